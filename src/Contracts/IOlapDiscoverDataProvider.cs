/*
 * Declares seven asynchronous discovery calls, one per metadata kind: cubes, dimensions,
 * hierarchies, levels, measures, members and KPIs. Each takes a sequence of KeyValueItem
 * properties and a sequence of restrictions, and returns a task of the matching metadata sequence,
 * so callers await each kind separately.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// Discovers the metadata of the cubes of a data source.
    /// </summary>
    internal interface IOlapDiscoverDataProvider
    {
        Task<IEnumerable<Cube>> DiscoverCubesAsync(IEnumerable<KeyValueItem> properties, IEnumerable<KeyValueItem> restrictions);

        Task<IEnumerable<Dimension>> DiscoverDimensionsAsync(IEnumerable<KeyValueItem> properties, IEnumerable<KeyValueItem> restrictions);

        Task<IEnumerable<Hierarchy>> DiscoverHierarchiesAsync(IEnumerable<KeyValueItem> properties, IEnumerable<KeyValueItem> restrictions);

        Task<IEnumerable<Level>> DiscoverLevelsAsync(IEnumerable<KeyValueItem> properties, IEnumerable<KeyValueItem> restrictions);

        Task<IEnumerable<Measure>> DiscoverMeasuresAsync(IEnumerable<KeyValueItem> properties, IEnumerable<KeyValueItem> restrictions);

        Task<IEnumerable<Member>> DiscoverMembersAsync(IEnumerable<KeyValueItem> properties, IEnumerable<KeyValueItem> restrictions);

        Task<IEnumerable<Kpi>> DiscoverKpisAsync(IEnumerable<KeyValueItem> properties, IEnumerable<KeyValueItem> restrictions);
    }
}
