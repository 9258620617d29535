// Stand-in for the CAD host (not rebuilt): an event source that add-in sinks connect to through
// the standard connection-point interfaces (FindConnectionPoint by the sink's IID, Advise with a
// cookie, Unadvise), as the host's event objects do.
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Host
{
    public abstract partial class EventSource : IConnectionPointContainer
    {
        private const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);
        private const int CONNECT_E_CANNOTCONNECT = unchecked((int)0x80040202);
        private readonly SinkConnectionPoint m_point;

        protected EventSource(Type sinkInterface)
        {
            m_point = new SinkConnectionPoint(this, sinkInterface);
        }

        public int SinkCount => m_point.Sinks.Count;

        /// <summary>
        /// Throws E_NOTIMPL here, where a COM connection-point container returns an enumerator over
        /// its connection points; a caller must look up the point with FindConnectionPoint by the
        /// sink's IID instead.
        /// </summary>
        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            throw new COMException("Not implemented.", unchecked((int)0x80004001));
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != m_point.Interface.GUID)
            {
                ppCP = null;
                throw new COMException("No connection point for " + riid + ".", CONNECT_E_NOCONNECTION);
            }

            ppCP = m_point;
        }

        /// <summary>Calls every advised sink; a sink that throws is reported and the others still run.</summary>
        protected void Raise<TSink>(Action<TSink> call)
        {
            foreach (object sink in m_point.Sinks.Values.ToList())
            {
                try
                {
                    call((TSink)sink);
                }
                catch (Exception ex)
                {
                    HostLog.SinkFailure(typeof(TSink).Name, ex);
                }
            }
        }

        private sealed class SinkConnectionPoint : IConnectionPoint
        {
            private readonly EventSource m_owner;
            private int m_nextCookie = 1;

            internal SinkConnectionPoint(EventSource owner, Type sinkInterface)
            {
                m_owner = owner;
                Interface = sinkInterface;
            }

            internal Type Interface { get; }

            internal SortedDictionary<int, object> Sinks { get; } = new SortedDictionary<int, object>();

            public void GetConnectionInterface(out Guid pIID) => pIID = Interface.GUID;

            public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) => ppCPC = m_owner;

            public void Advise(object pUnkSink, out int pdwCookie)
            {
                if (pUnkSink == null || !Interface.IsInstanceOfType(pUnkSink))
                {
                    throw new COMException("The sink does not implement " + Interface.Name + ".", CONNECT_E_CANNOTCONNECT);
                }

                pdwCookie = m_nextCookie++;
                Sinks.Add(pdwCookie, pUnkSink);
            }

            public void Unadvise(int dwCookie)
            {
                if (!Sinks.Remove(dwCookie))
                {
                    throw new COMException("Unknown cookie " + dwCookie + ".", CONNECT_E_NOCONNECTION);
                }
            }

            public void EnumConnections(out IEnumConnections ppEnum)
            {
                throw new COMException("Not implemented.", unchecked((int)0x80004001));
            }
        }
    }

    /// <summary>Where the stand-in reports what a real host would swallow silently.</summary>
    public static partial class HostLog
    {
        public static readonly List<string> Failures = new List<string>();

        public static void SinkFailure(string sink, Exception ex)
        {
            string line = "host: " + sink + " threw " + ex;
            lock (Failures)
            {
                Failures.Add(line);
            }

            Console.Error.WriteLine(line);
        }
    }
}
