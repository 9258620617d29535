// The tests drive the add-in's internal members.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PropertyTools.Tests")]
