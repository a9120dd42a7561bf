namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// An element that can stand on an axis.
    /// </summary>
    internal interface ICoreOlapElement
    {
        /// <summary>
        /// Gets the unique name of the element.
        /// </summary>
        string UniqueName { get; }
    }
}
