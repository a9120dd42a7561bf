namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// A position of an axis: a row of items, one for each axis element.
    /// </summary>
    internal interface IPosition<TKey, TValue>
    {
        /// <summary>
        /// Gets the number of items in the position.
        /// </summary>
        int ItemsCount { get; }

        /// <summary>
        /// Returns the index of the item with the key of the given item, or -1.
        /// </summary>
        int IndexOf(TValue item);

        /// <summary>
        /// Returns the item at the given index.
        /// </summary>
        TValue GetItem(int index);

        /// <summary>
        /// Returns the key of the item at the given index.
        /// </summary>
        TKey GetItemKey(int index);

        /// <summary>
        /// Returns the key of the parent of the item at the given index.
        /// </summary>
        TKey GetItemParentKey(int index);

        /// <summary>
        /// Returns the depth of the item at the given index.
        /// </summary>
        int GetItemDepth(int index);
    }
}
