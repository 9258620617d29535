// Stand-in for the CAD host (not rebuilt): the host's small collection objects (name-value maps,
// object collections, enumerators) and the base of its 1-based item collections.
using System.Collections;
using System.Runtime.InteropServices;

namespace Host
{
    /// <summary>Base of the host's collections: 1-based integer index or name, COMException for a missing item.</summary>
    public abstract partial class HostCollection<T> : IEnumerable where T : class
    {
        protected readonly List<T> m_items = new List<T>();

        public int Count => m_items.Count;

        public IEnumerator GetEnumerator() => m_items.ToList().GetEnumerator();

        internal List<T> Items => m_items;

        protected virtual string NameOf(T item) => null;

        protected T ItemAt(object index)
        {
            if (index is int || index is short || index is long)
            {
                int position = Convert.ToInt32(index);
                if (position < 1 || position > m_items.Count)
                {
                    throw HostErrors.InvalidArgument("Index " + position + " is out of range 1.." + m_items.Count + ".");
                }

                return m_items[position - 1];
            }

            if (index is string name)
            {
                T found = m_items.FirstOrDefault(item => string.Equals(NameOf(item), name, StringComparison.Ordinal));
                if (found == null)
                {
                    throw HostErrors.InvalidArgument("No item named '" + name + "'.");
                }

                return found;
            }

            throw HostErrors.InvalidArgument("Unsupported index " + (index ?? "null") + ".");
        }
    }

    /// <summary>The failures that the host reports as COM errors.</summary>
    public static partial class HostErrors
    {
        public const int E_INVALIDARG = unchecked((int)0x80070057);
        public const int E_FAIL = unchecked((int)0x80004005);

        public static COMException InvalidArgument(string message) => new COMException(message, E_INVALIDARG);

        public static COMException Fail(string message) => new COMException(message, E_FAIL);

        public static bool IsMissing(object value) => value == null || value == Type.Missing || value is System.Reflection.Missing;
    }

    public partial class NameValueMap : Inventor.NameValueMap
    {
        private readonly List<KeyValuePair<string, object>> m_entries = new List<KeyValuePair<string, object>>();

        public int Count => m_entries.Count;

        public void Add(string Name, object Value)
        {
            m_entries.Add(new KeyValuePair<string, object>(Name, Value));
        }

        /// <summary>
        /// In this stub a name that is not in the map gives null, where Inventor's NameValueMap
        /// raises an error.
        /// </summary>
        public object get_Value(string Name) => m_entries.FirstOrDefault(e => e.Key == Name).Value;

        public IEnumerator GetEnumerator() => m_entries.Select(e => e.Value).ToList().GetEnumerator();
    }

    public partial class ObjectCollection : Inventor.ObjectCollection
    {
        private readonly List<object> m_items = new List<object>();

        public ObjectCollection(IEnumerable<object> items = null)
        {
            if (items != null)
            {
                m_items.AddRange(items);
            }
        }

        public int Count => m_items.Count;

        /// <summary>
        /// In this stub an index outside 1..Count throws ArgumentOutOfRangeException from List, not
        /// the COMException that Inventor's collections raise.
        /// </summary>
        public object this[int Index] => m_items[Index - 1];

        public void Add(object Object) => m_items.Add(Object);

        public void Clear() => m_items.Clear();

        public void Remove(int Index) => m_items.RemoveAt(Index - 1);

        public IEnumerator GetEnumerator() => m_items.ToList().GetEnumerator();
    }

    public partial class ObjectsEnumerator : Inventor.ObjectsEnumerator
    {
        private readonly List<object> m_items;

        public ObjectsEnumerator(IEnumerable<object> items)
        {
            m_items = items.ToList();
        }

        public int Count => m_items.Count;

        /// <summary>
        /// As in ObjectCollection, a bad index throws ArgumentOutOfRangeException in this stub
        /// rather than Inventor's COMException.
        /// </summary>
        public object this[int Index] => m_items[Index - 1];

        public virtual void _VtblGap1_1()
        {
        }

        public IEnumerator GetEnumerator() => m_items.GetEnumerator();
    }
}
