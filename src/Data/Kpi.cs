namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// A key performance indicator of a cube; a flat data source has none.
    /// </summary>
    internal class Kpi
    {
    }
}
