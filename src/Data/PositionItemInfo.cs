using System.Collections.Generic;
using System.Linq;

namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// A node of the tree of the positions of an axis: one item of a position, and the dictionary of
    /// the nodes of the next items of the positions that share its prefix, by key.
    /// </summary>
    internal class PositionItemInfo<TKey, TValue> : Dictionary<TKey, PositionItemInfo<TKey, TValue>>
    {
        private PositionItemInfo<TKey, TValue> _host;

        /// <summary>
        /// Initializes the root node, whose children are the first items of the positions.
        /// </summary>
        public PositionItemInfo()
        {
        }

        /// <summary>
        /// Initializes the node of the item at the given index of a position.
        /// </summary>
        public PositionItemInfo(PositionItemInfo<TKey, TValue> host, IPosition<TKey, TValue> position, int index)
        {
            _host = host;
            this.Key = position.GetItemKey(index);
            this.ParentKey = position.GetItemParentKey(index);
            this.PositionItem = position.GetItem(index);
            this.PositionItemIndex = index;
            this.PositionItemDepth = position.GetItemDepth(index);
        }

        /// <summary>
        /// Gets the key of the item.
        /// </summary>
        public TKey Key { get; private set; }

        /// <summary>
        /// Gets the key of the parent of the item.
        /// </summary>
        public TKey ParentKey { get; private set; }

        /// <summary>
        /// Gets the item.
        /// </summary>
        public TValue PositionItem { get; private set; }

        /// <summary>
        /// Gets the index of the item in its position.
        /// </summary>
        public int PositionItemIndex { get; private set; }

        /// <summary>
        /// Gets the depth of the item.
        /// </summary>
        public int PositionItemDepth { get; private set; }

        /// <summary>
        /// Gets the smallest depth of the child nodes.
        /// </summary>
        public int PositionItemDepthMin
        {
            get { return this.Count == 0 ? 0 : this.Values.Min(pi => pi.PositionItemDepth); }
        }

        /// <summary>
        /// Gets whether the children of the item stand beside it, added by an expand.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return _host != null
                    && _host.Values.Any(pi => EqualityComparer<TKey>.Default.Equals(pi.ParentKey, this.Key));
            }
        }
    }
}
