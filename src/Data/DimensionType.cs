namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// The kind of a dimension.
    /// </summary>
    internal enum DimensionType
    {
        /// <summary>
        /// A dimension of the data.
        /// </summary>
        Regular,

        /// <summary>
        /// The measures dimension.
        /// </summary>
        Measure
    }
}
