using System.Collections.Generic;

namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// A member as it stands in a tuple of an axis.
    /// </summary>
    internal class AxisMember
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AxisMember"/> class.
        /// </summary>
        public AxisMember()
        {
            this.Properties = new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets or sets the display name of the member.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the unique name of the member.
        /// </summary>
        public string UniqueName { get; set; }

        /// <summary>
        /// Gets or sets the unique name of the hierarchy of the member.
        /// </summary>
        public string HierarchyUniqueName { get; set; }

        /// <summary>
        /// Gets or sets the unique name of the level of the member.
        /// </summary>
        public string LevelUniqueName { get; set; }

        /// <summary>
        /// Gets or sets the depth of the level of the member.
        /// </summary>
        public int LevelNumber { get; set; }

        /// <summary>
        /// Gets the depth of the level of the member.
        /// </summary>
        public int Depth
        {
            get { return this.LevelNumber; }
        }

        /// <summary>
        /// Gets or sets the display information: the number of children of the member.
        /// </summary>
        public uint DisplayInfo { get; set; }

        /// <summary>
        /// Gets or sets the key the member is sorted by.
        /// </summary>
        public object SortKey { get; set; }

        /// <summary>
        /// Gets the properties of the member, such as PARENT_UNIQUE_NAME and memberId.
        /// </summary>
        public IDictionary<string, string> Properties { get; private set; }

        /// <summary>
        /// Gets or sets the position the member stands in.
        /// </summary>
        public IPosition<string, object> Position { get; set; }

        /// <summary>
        /// Returns a copy of the member with its own properties.
        /// </summary>
        public AxisMember Clone()
        {
            AxisMember clone = (AxisMember)this.MemberwiseClone();
            clone.Properties = new Dictionary<string, string>(this.Properties);
            return clone;
        }
    }
}
