// Stand-in for the CAD host (not rebuilt): a document's browser panes. The "Model" pane has one
// node per top item (an assembly's occurrences, a drawing's sheets); Reorder moves the items
// themselves, as the host's browser does.
using System.Collections;

namespace Host
{
    public partial class BrowserPanes : HostCollection<BrowserPane>, Inventor.BrowserPanes
    {
        internal BrowserPanes(Document document, IList items)
        {
            m_items.Add(new BrowserPane(document, "Model", items));
        }

        protected override string NameOf(BrowserPane item) => item.Name;

        public Inventor.BrowserPane this[object Index] => ItemAt(Index);
    }

    public partial class BrowserPane : Inventor.BrowserPaneObject
    {
        private readonly Document m_document;
        private readonly IList m_items;
        private readonly Dictionary<object, BrowserNode> m_nodes = new Dictionary<object, BrowserNode>();

        internal BrowserPane(Document document, string name, IList items)
        {
            m_document = document;
            Name = name;
            m_items = items;
        }

        public string Name { get; }

        public Inventor.BrowserNode GetBrowserNodeFromObject(object Object)
        {
            // In this stub only the pane's top items have nodes, so a nested occurrence, a feature
            // or a view on a sheet throws, whereas Inventor gives a node for any object shown in
            // the pane.
            if (Object == null || !m_items.Contains(Object))
            {
                throw HostErrors.InvalidArgument("The object has no node in the " + Name + " pane.");
            }

            if (!m_nodes.TryGetValue(Object, out BrowserNode node))
            {
                node = new BrowserNode(Object);
                m_nodes.Add(Object, node);
            }

            return node;
        }

        public void Reorder(Inventor.BrowserNode TargetNode, bool Before, object Nodes)
        {
            BrowserNode target = TargetNode as BrowserNode ?? throw HostErrors.InvalidArgument("No target node.");
            List<BrowserNode> moving = new List<BrowserNode>();
            if (Nodes is BrowserNode single)
            {
                moving.Add(single);
            }
            else if (Nodes is IEnumerable many)
            {
                moving.AddRange(many.OfType<BrowserNode>());
            }

            if (moving.Count == 0 || moving.Any(n => !m_items.Contains(n.NativeObject)) || !m_items.Contains(target.NativeObject))
            {
                throw HostErrors.InvalidArgument("The nodes are not in the " + Name + " pane.");
            }

            m_document.Change(() =>
            {
                foreach (BrowserNode node in moving)
                {
                    if (node == target)
                    {
                        continue;
                    }

                    m_items.Remove(node.NativeObject);
                    int index = m_items.IndexOf(target.NativeObject);
                    m_items.Insert(Before ? index : index + 1, node.NativeObject);
                }
            });
        }
    }

    public partial class BrowserNode : Inventor.BrowserNode
    {
        internal BrowserNode(object nativeObject)
        {
            NativeObject = nativeObject;
        }

        public object NativeObject { get; }
    }
}
