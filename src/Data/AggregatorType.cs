namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// The kind of aggregation of a measure.
    /// </summary>
    internal enum AggregatorType
    {
        /// <summary>
        /// The sum of the values.
        /// </summary>
        Sum
    }
}
