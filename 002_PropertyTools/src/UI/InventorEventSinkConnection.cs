/*
 * Attaches a sink object to a COM event source through the standard connection-point interfaces
 * and detaches it again on disposal. Connect looks up the connection point for the sink's
 * interface id, advises the sink and keeps the returned cookie. Dispose unadvises with that cookie
 * and releases the connection point. Failures are logged and reported as false rather than thrown,
 * and the instance can be connected again after a failure or after Dispose.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using PropertyTools.Utilities;

namespace PropertyTools.UI
{
    internal sealed class InventorEventSinkConnection : IDisposable
    {
        private readonly object m_source;
        private readonly Guid m_sinkIid;
        private readonly object m_sink;
        private readonly string m_label;
        private IConnectionPoint m_connectionPoint;
        private int m_cookie;
        private bool m_connected;

        internal InventorEventSinkConnection(object source, Guid sinkIid, object sink, string label)
        {
            m_source = source;
            m_sinkIid = sinkIid;
            m_sink = sink;
            m_label = label;
        }

        internal bool IsConnected
        {
            get { return m_connected; }
        }

        /// <summary>
        /// Builds and connects in one step and returns null on failure. The failed instance has
        /// already released any connection point, so the caller has nothing to dispose.
        /// </summary>
        internal static InventorEventSinkConnection TryConnect(object source, Guid sinkIid, object sink, string label)
        {
            InventorEventSinkConnection connection = new InventorEventSinkConnection(source, sinkIid, sink, label);
            return connection.Connect() ? connection : null;
        }

        internal bool Connect()
        {
            // Repeated calls on a connected instance succeed without advising the sink a second
            // time.
            if (m_connected)
            {
                return true;
            }

            try
            {
                IConnectionPointContainer container = m_source as IConnectionPointContainer;
                if (container == null)
                {
                    PropertyToolsLog.Write("InventorEventSinkConnection", m_label + ": source does not expose IConnectionPointContainer; cannot advise the sink.");
                    return false;
                }

                // FindConnectionPoint takes the id by ref, and a readonly field cannot be passed
                // by ref outside the constructor, so a local copy is passed instead.
                Guid iid = m_sinkIid;
                container.FindConnectionPoint(ref iid, out m_connectionPoint);
                if (m_connectionPoint == null)
                {
                    PropertyToolsLog.Write("InventorEventSinkConnection", m_label + ": no connection point found for " + iid + ".");
                    return false;
                }

                // The cookie identifies this advise and is what Dispose later hands to Unadvise to
                // detach the same sink.
                m_connectionPoint.Advise(m_sink, out m_cookie);
                m_connected = true;
                PropertyToolsLog.Write("InventorEventSinkConnection", m_label + " sink advised via IConnectionPoint (cookie=" + m_cookie + ").");
                return true;
            }
            catch (Exception ex)
            {
                PropertyToolsLog.Write("InventorEventSinkConnection", m_label + ": advising the sink failed.", ex);
                // An exception from FindConnectionPoint or Advise leaves m_connected false.
                // Releasing here clears any connection point already found, so a later Connect
                // starts fresh.
                ReleaseConnectionPoint();
                return false;
            }
        }

        public void Dispose()
        {
            if (m_connected && m_connectionPoint != null)
            {
                try
                {
                    m_connectionPoint.Unadvise(m_cookie);
                    PropertyToolsLog.Write("InventorEventSinkConnection", m_label + " sink unadvised.");
                }
                catch (Exception ex)
                {
                    PropertyToolsLog.Write("InventorEventSinkConnection", m_label + ": unadvising the sink failed.", ex);
                }
            }

            // State is reset even when Unadvise failed or nothing was connected. This makes a
            // second Dispose harmless and lets Connect be called again.
            m_connected = false;
            m_cookie = 0;
            ReleaseConnectionPoint();
        }

        private void ReleaseConnectionPoint()
        {
            if (m_connectionPoint == null)
            {
                return;
            }

            try
            {
                Marshal.ReleaseComObject(m_connectionPoint);
            }
            catch (Exception ex)
            {
                PropertyToolsLog.Write("InventorEventSinkConnection", m_label + ": releasing the connection point failed.", ex);
            }

            // Clearing the field stops a later Dispose or failed Connect from releasing the same
            // object twice.
            m_connectionPoint = null;
        }
    }
}
