namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// A cube of the data source.
    /// </summary>
    internal class Cube
    {
        /// <summary>
        /// Gets or sets the name of the cube.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the display name of the cube.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the description of the cube.
        /// </summary>
        public string Description { get; set; }
    }
}
