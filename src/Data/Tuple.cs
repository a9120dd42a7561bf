using System.Collections.Generic;

namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// A tuple of an axis: one member for each axis element.
    /// </summary>
    internal class Tuple : IPosition<string, object>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Tuple"/> class.
        /// </summary>
        /// <param name="members">The members of the tuple.</param>
        public Tuple(AxisMember[] members)
        {
            this.Members = members;
        }

        /// <summary>
        /// Gets the members of the tuple.
        /// </summary>
        public IList<AxisMember> Members { get; private set; }

        /// <summary>
        /// Gets the number of members in the tuple.
        /// </summary>
        public int ItemsCount
        {
            get { return this.Members.Count; }
        }

        /// <summary>
        /// Returns the index of the member with the unique name of the given member, or -1.
        /// </summary>
        public int IndexOf(object item)
        {
            AxisMember member = (AxisMember)item;
            for (int i = 0; i < this.Members.Count; i++)
            {
                if (this.Members[i].UniqueName == member.UniqueName)
                {
                    return i;
                }
            }
            return -1;
        }

        public object GetItem(int index)
        {
            return this.Members[index];
        }

        public string GetItemKey(int index)
        {
            return this.Members[index].UniqueName;
        }

        public string GetItemParentKey(int index)
        {
            string parentUniqueName;
            this.Members[index].Properties.TryGetValue("PARENT_UNIQUE_NAME", out parentUniqueName);
            return parentUniqueName;
        }

        public int GetItemDepth(int index)
        {
            return this.Members[index].Depth;
        }
    }
}
