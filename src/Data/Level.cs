namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// A level of a hierarchy.
    /// </summary>
    internal class Level
    {
        /// <summary>
        /// Gets or sets the name of the level.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the unique name of the level.
        /// </summary>
        public string UniqueName { get; set; }

        /// <summary>
        /// Gets or sets the display name of the level.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the unique name of the hierarchy of the level.
        /// </summary>
        public string HierarchyUniqueName { get; set; }

        /// <summary>
        /// Gets or sets the unique name of the dimension of the level.
        /// </summary>
        public string DimensionUniqueName { get; set; }

        /// <summary>
        /// Gets or sets the depth of the level in its hierarchy.
        /// </summary>
        public int Depth { get; set; }
    }
}
