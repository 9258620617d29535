/*
 * Wraps a generic sink connection around a user-input sink built from the given callbacks,
 * exposing only connect, connection status and dispose.
 */
using System;
using Inventor;
using PropertyTools.Utilities;

namespace PropertyTools.UI
{
    internal sealed class InventorUserInputEventsConnection : IDisposable
    {
        private readonly InventorEventSinkConnection m_connection;

        internal InventorUserInputEventsConnection(
            UserInputEvents source,
            UserInputEventsSink_OnPreSelectEventHandler onPreSelect = null,
            UserInputEventsSink_OnSelectEventHandler onSelect = null,
            UserInputEventsSink_OnUnSelectEventHandler onUnSelect = null,
            UserInputEventsSink_OnLinearMarkingMenuEventHandler onLinearMarkingMenu = null)
        {
            // A null source is rejected here rather than surfacing later as a failed Connect.
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // Construction only prepares the connection; nothing is advised until Connect is
            // called. The interface id comes from the interop type's Guid. The sink is created
            // once and held by the inner connection for its whole life.
            m_connection = new InventorEventSinkConnection(
                source,
                typeof(UserInputEventsSink).GUID,
                new InventorUserInputEventsSink(onPreSelect, onSelect, onUnSelect, onLinearMarkingMenu),
                "UserInputEvents");
        }

        internal bool IsConnected
        {
            get { return m_connection.IsConnected; }
        }

        internal bool Connect()
        {
            return m_connection.Connect();
        }

        public void Dispose()
        {
            m_connection.Dispose();
        }
    }
}
