namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// A dimension of a cube.
    /// </summary>
    internal class Dimension
    {
        /// <summary>
        /// Gets or sets the name of the dimension.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the unique name of the dimension.
        /// </summary>
        public string UniqueName { get; set; }

        /// <summary>
        /// Gets or sets the display name of the dimension.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the description of the dimension.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the default hierarchy name of the dimension.
        /// </summary>
        public string DefaultHierarchy { get; set; }

        /// <summary>
        /// Gets or sets the kind of the dimension.
        /// </summary>
        public DimensionType DimensionType { get; set; }
    }
}
