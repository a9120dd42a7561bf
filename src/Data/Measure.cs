namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// A measure of a cube.
    /// </summary>
    internal class Measure
    {
        /// <summary>
        /// Gets or sets the name of the measure.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the unique name of the measure.
        /// </summary>
        public string UniqueName { get; set; }

        /// <summary>
        /// Gets or sets the display name of the measure.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the format string of the measure's values.
        /// </summary>
        public string DefaultFormatString { get; set; }

        /// <summary>
        /// Gets or sets the display folder of the measure.
        /// </summary>
        public string MeasureDisplayFolder { get; set; }
    }
}
