namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// A member of a hierarchy level.
    /// </summary>
    internal class Member
    {
        /// <summary>
        /// Gets or sets the name of the member.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the unique name of the member.
        /// </summary>
        public string UniqueName { get; set; }

        /// <summary>
        /// Gets or sets the display name of the member.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the unique name of the dimension of the member.
        /// </summary>
        public string DimensionUniqueName { get; set; }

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
        public int LevelDepth { get; set; }

        /// <summary>
        /// Gets or sets the depth of the level of the parent member.
        /// </summary>
        public int ParentLevel { get; set; }

        /// <summary>
        /// Gets or sets the unique name of the parent member.
        /// </summary>
        public string ParentUniqueName { get; set; }

        /// <summary>
        /// Gets or sets the number of children of the member.
        /// </summary>
        public int ChildrenCardinality { get; set; }
    }
}
