using System.Collections.Generic;

namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// Finds positions of an axis by the keys of their items, and arranges them in a tree.
    /// </summary>
    internal class PositionResolver<TKey, TValue>
    {
        private int _tupleSize;

        /// <summary>
        /// Initializes a new instance of the <see cref="PositionResolver{TKey, TValue}"/> class.
        /// </summary>
        /// <param name="positions">The positions, kept live.</param>
        /// <param name="tupleSize">The number of items in each position.</param>
        public PositionResolver(IList<IPosition<TKey, TValue>> positions, int tupleSize)
        {
            this.Positions = positions;
            _tupleSize = tupleSize;
        }

        /// <summary>
        /// Gets the positions.
        /// </summary>
        public IList<IPosition<TKey, TValue>> Positions { get; private set; }

        /// <summary>
        /// Gets the root of the tree of the positions, built from the positions as they are now.
        /// </summary>
        public PositionItemInfo<TKey, TValue> RootPositionInfo
        {
            get
            {
                PositionItemInfo<TKey, TValue> root = new PositionItemInfo<TKey, TValue>();
                foreach (IPosition<TKey, TValue> position in this.Positions)
                {
                    PositionItemInfo<TKey, TValue> host = root;
                    for (int i = 0; i < _tupleSize && i < position.ItemsCount; i++)
                    {
                        PositionItemInfo<TKey, TValue> node;
                        if (!host.TryGetValue(position.GetItemKey(i), out node))
                        {
                            node = new PositionItemInfo<TKey, TValue>(host, position, i);
                            host.Add(node.Key, node);
                        }
                        host = node;
                    }
                }
                return root;
            }
        }

        /// <summary>
        /// Returns the index of the position whose items have the keys of the given one, in order, or -1.
        /// </summary>
        public int GetPositionIndex(IPosition<TKey, TValue> position)
        {
            EqualityComparer<TKey> comparer = EqualityComparer<TKey>.Default;
            for (int p = 0; p < this.Positions.Count; p++)
            {
                IPosition<TKey, TValue> candidate = this.Positions[p];
                if (candidate.ItemsCount != position.ItemsCount)
                {
                    continue;
                }
                int i = 0;
                while (i < position.ItemsCount && comparer.Equals(candidate.GetItemKey(i), position.GetItemKey(i)))
                {
                    i++;
                }
                if (i == position.ItemsCount)
                {
                    return p;
                }
            }
            return -1;
        }
    }
}
