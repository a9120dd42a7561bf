using System;

namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// A hierarchy of a dimension.
    /// </summary>
    internal class Hierarchy : ICoreOlapElement
    {
        /// <summary>
        /// Gets or sets the name of the hierarchy.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the unique name of the hierarchy.
        /// </summary>
        public string UniqueName { get; set; }

        /// <summary>
        /// Gets or sets the unique name of the dimension of the hierarchy.
        /// </summary>
        public string DimensionUniqueName { get; set; }

        /// <summary>
        /// Gets or sets the display name of the hierarchy.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the description of the hierarchy.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the display folder of the hierarchy.
        /// </summary>
        public string HierarchyDisplayFolder { get; set; }

        /// <summary>
        /// Gets or sets the callback that provides the sort key of a member.
        /// </summary>
        public Func<Member, string, object> SortKeyCallback { get; set; }
    }
}
