using Inventor;
using PropertyTools.UI;
using Xunit;

namespace PropertyTools.Tests
{
    /// <summary>The add-in's event sinks as the host stand-in drives them through its connection points.</summary>
    public class HostTests
    {
        [Fact]
        public void UserInputConnection_ForwardsSelectAndUnselect_UntilDisposed()
        {
            using (new TestHome())
            {
                var application = new Host.Application();
                application.HostDocuments.AddDocument(DocumentTypeEnum.kPartDocumentObject);
                Host.UserInputEvents events = application.HostCommandManager.HostUserInputEvents;
                var selected = new List<object>();
                var unselected = new List<object>();
                // The lambdas match the host's select and unselect event signatures, including the
                // ref collection, and only record the objects each event carries.
                var connection = new InventorUserInputEventsConnection(
                    events,
                    onSelect: (ObjectsEnumerator just, ref ObjectCollection more, SelectionDeviceEnum device, Point model, Point2d view, View v) => selected.AddRange(just.Cast<object>()),
                    onUnSelect: (ObjectsEnumerator gone, SelectionDeviceEnum device, Point model, Point2d view, View v) => unselected.AddRange(gone.Cast<object>()));

                Assert.True(connection.Connect());
                // A second Connect on a connected sink still returns true without adding another
                // sink, so the source keeps one.
                Assert.True(connection.Connect());
                Assert.Equal(1, events.SinkCount);

                object first = new object();
                object second = new object();
                application.Select(new[] { first });
                application.Select(new[] { second });
                Assert.Equal(new[] { first, second }, selected);
                Assert.Equal(new[] { first }, unselected);

                // Dispose can also be called twice. After it the source has no sink, so clearing
                // the selection, which would unselect the second object, no longer reaches the
                // callback.
                connection.Dispose();
                connection.Dispose();
                Assert.Equal(0, events.SinkCount);
                application.Select(new object[0]);
                Assert.Single(unselected);
            }
        }

        [Fact]
        public void ApplicationEventsSink_DropsDocumentChangesWhilePaused()
        {
            using (new TestHome())
            {
                var application = new Host.Application();
                Host.Document part = application.HostDocuments.AddDocument(DocumentTypeEnum.kPartDocumentObject);
                var sink = new InventorApplicationEventsSink();
                var timings = new List<EventTimingEnum>();
                sink.OnDocumentChangeHandler = (document, timing, reasons, context) => timings.Add(timing);
                using InventorEventSinkConnection connection = InventorEventSinkConnection.TryConnect(application.ApplicationEvents, typeof(ApplicationEventsSink).GUID, sink, "ApplicationEvents");
                Assert.NotNull(connection);

                // Pauses nest. Leaving the inner one does not resume, since the outer pause still
                // holds, so both changes below are dropped.
                using (sink.PauseDocumentChange())
                {
                    using (sink.PauseDocumentChange())
                    {
                        part.Change();
                    }

                    part.Change();
                }

                Assert.Empty(timings);
                // Once both pauses end, one change reaches the handler twice, once before and once
                // after.
                part.Change();
                Assert.Equal("kBefore kAfter", string.Join(" ", timings));
            }
        }

        [Fact]
        public void SinkConnection_FailsForASinkTheSourceDoesNotServe()
        {
            using (new TestHome())
            {
                var application = new Host.Application();
                // The application events source serves no user-interface sink, so TryConnect
                // returns null. An object with no connection points also gives null instead of
                // throwing.
                object connection = InventorEventSinkConnection.TryConnect(application.ApplicationEvents, typeof(UserInterfaceEventsSink).GUID, new InventorUserInterfaceEventsSink(), "ApplicationEvents");
                Assert.Null(connection);
                Assert.Null(InventorEventSinkConnection.TryConnect(new object(), typeof(ApplicationEventsSink).GUID, new InventorApplicationEventsSink(), "none"));
            }
        }
    }
}
