/*
 * Pairs a string key with a list of items; the parameterless constructor starts with an empty key
 * and a new list.
 */
using System.Collections.Generic;

namespace Infragistics.Olap.Core
{
    internal class KeyListPair<T>
    {
        internal string Key { get; set; }
        internal IList<T> List { get; set; }

        internal KeyListPair()
        {
            this.Key = string.Empty;
            this.List = new List<T>();
        }

        /// <summary>
        /// Keeps the given list reference itself, so later changes to it show here.
        /// </summary>
        internal KeyListPair(string key, IList<T> list)
        {
            this.Key = key;
            this.List = list;
        }
    }
}
