/*
 * Receives mouse notifications from the host and forwards clicks and moves to optional callbacks
 * that can be set or cleared at any time, passing the host's arguments through unchanged. Up,
 * down, double-click and leave events are accepted but ignored.
 */
using Inventor;
using PropertyTools.Utilities;

namespace PropertyTools.UI
{
    internal sealed class InventorMouseEventsSink : MouseEventsSink
    {
        internal MouseEventsSink_OnMouseClickEventHandler OnMouseClickHandler { get; set; }
        internal MouseEventsSink_OnMouseMoveEventHandler OnMouseMoveHandler { get; set; }

        public void OnMouseClick(MouseButtonEnum Button, ShiftStateEnum ShiftKeys, Point ModelPosition, Point2d ViewPosition, View View)
        {
            OnMouseClickHandler?.Invoke(Button, ShiftKeys, ModelPosition, ViewPosition, View);
        }

        public void OnMouseMove(MouseButtonEnum Button, ShiftStateEnum ShiftKeys, Point ModelPosition, Point2d ViewPosition, View View)
        {
            // Runs for every pointer movement the host reports, so any work in this handler
            // repeats at that rate.
            OnMouseMoveHandler?.Invoke(Button, ShiftKeys, ModelPosition, ViewPosition, View);
        }

        public void OnMouseUp(MouseButtonEnum Button, ShiftStateEnum ShiftKeys, Point ModelPosition, Point2d ViewPosition, View View)
        {
        }

        public void OnMouseDown(MouseButtonEnum Button, ShiftStateEnum ShiftKeys, Point ModelPosition, Point2d ViewPosition, View View)
        {
        }

        public void OnMouseDoubleClick(MouseButtonEnum Button, ShiftStateEnum ShiftKeys, Point ModelPosition, Point2d ViewPosition, View View)
        {
        }

        public void OnMouseLeave(MouseButtonEnum Button, ShiftStateEnum ShiftKeys, View View)
        {
        }
    }
}
