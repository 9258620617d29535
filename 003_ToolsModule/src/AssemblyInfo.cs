[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PropertyTools.Tests")]
