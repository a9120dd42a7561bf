namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// A provider of a flat data source, as the axis providers are handed it.
    /// </summary>
    internal interface IFlatDataProvider
    {
    }
}
