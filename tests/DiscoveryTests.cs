/*
 * Checks what the flat provider's discover methods return for the sales sample: cubes, dimensions,
 * hierarchies, levels, measures, KPIs and members. It also covers restrictions on those requests
 * and the measures dimension that the constructor fills in. The tests read the provider only
 * through discovery calls, apart from one that inspects the metadata object handed to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infragistics.Olap.Core;
using Infragistics.Olap.Core.Data;
using Xunit;

namespace Infragistics.Olap.DataProvider.Flat.Tests
{
    public class DiscoveryTests
    {
        /// <summary>
        /// Builds restrictions from alternating key and value arguments. An odd count throws
        /// IndexOutOfRangeException when it reads the missing value.
        /// </summary>
        private static List<KeyValueItem> Restrict(params string[] keyValues)
        {
            var restrictions = new List<KeyValueItem>();
            for (int i = 0; i < keyValues.Length; i += 2)
            {
                restrictions.Add(new KeyValueItem { Key = keyValues[i], Value = keyValues[i + 1] });
            }
            return restrictions;
        }

        [Fact]
        public async Task DiscoversTheSchema()
        {
            var provider = (await Pivot.Create()).Provider;

            Assert.Equal("Sales", (await provider.DiscoverCubesAsync(null, null)).Single().Name);
            var dimensions = (await provider.DiscoverDimensionsAsync(null, null)).ToList();
            // The measures dimension comes first, ahead of the dimensions of the data.
            Assert.Equal(new[] { "[Measures]", "[Geography]", "[Product]" }, dimensions.Select(d => d.UniqueName));
            Assert.Equal(DimensionType.Measure, dimensions[0].DimensionType);
            Assert.Equal(new[] { "[Measures]", "[Geography].[Geography]", "[Product].[Product]" },
                (await provider.DiscoverHierarchiesAsync(null, null)).Select(h => h.UniqueName));
            var levels = (await provider.DiscoverLevelsAsync(null, null)).ToList();
            // Region is the top level at depth 0, and Country lies one below it.
            Assert.Equal(0, levels.Single(l => l.UniqueName == "[Geography].[Geography].[Region]").Depth);
            Assert.Equal(1, levels.Single(l => l.UniqueName == "[Geography].[Geography].[Country]").Depth);
            Assert.Equal(new[] { "[Geography].[Geography].[Region]", "[Geography].[Geography].[Country]" },
                (await provider.DiscoverLevelsAsync(null, Restrict("HIERARCHY_UNIQUE_NAME", "[Geography].[Geography]"))).Select(l => l.UniqueName));
            Assert.Equal("Country",
                (await provider.DiscoverLevelsAsync(null, Restrict("LEVEL_UNIQUE_NAME", "[Geography].[Geography].[Country]"))).Single().Name);
            Assert.Equal(new[] { "[Measures].[Amount]", "[Measures].[Units]" },
                (await provider.DiscoverMeasuresAsync(null, null)).Select(m => m.UniqueName));
            Assert.Empty(await provider.DiscoverKpisAsync(null, null));
        }

        [Fact]
        public async Task MeasuresDimensionIsNamedMeasuresWhenTheCallerLeavesItOut()
        {
            var cube = Pivot.Cube();
            cube.MeasuresDimensionMetadata = null;
            // The metadata has no measures dimension, yet the provider still reports one, named
            // [Measures] and captioned Measures, with no measures in it.
            var provider = new FlatDataProvider(Pivot.Sales(), new DataSourceMetadata { CubeMetadata = cube });
            var measures = (await provider.DiscoverDimensionsAsync(null, null)).First();
            Assert.Equal("[Measures]", measures.UniqueName);
            Assert.Equal("Measures", measures.Caption);
            Assert.Empty(await provider.DiscoverMeasuresAsync(null, null));

            cube = Pivot.Cube();
            cube.MeasuresDimensionMetadata.Name = "Values";
            // The provider is built only for its effect on cube. Its constructor gives the
            // caller's measures metadata the caption Measures and keeps the name Values.
            new FlatDataProvider(Pivot.Sales(), new DataSourceMetadata { CubeMetadata = cube });
            Assert.Equal("Values", cube.MeasuresDimensionMetadata.Name);
            Assert.Equal("Measures", cube.MeasuresDimensionMetadata.Caption);
        }

        [Fact]
        public async Task DiscoversMembersByHierarchyLevelAndParent()
        {
            var provider = (await Pivot.Create()).Provider;

            var all = (await provider.DiscoverMembersAsync(null, Restrict("HIERARCHY_UNIQUE_NAME", "[Geography].[Geography]"))).ToList();
            // Members are listed level by level, regions before countries. Each region's
            // cardinality is its number of countries: Europe has France and Spain, so 2.
            Assert.Equal(new[] { "Europe 2", "Asia 1", "France 0", "Spain 0", "Japan 0" }, all.Select(m => m.Caption + " " + m.ChildrenCardinality));
            // A country's unique name carries its region's key before its own.
            Assert.Equal("[Geography].[Geography].[Country].&[Europe]&[France]", all[2].UniqueName);
            Assert.Equal(all[0].UniqueName, all[2].ParentUniqueName);

            var countries = await provider.DiscoverMembersAsync(null, Restrict("LEVEL_UNIQUE_NAME", "[Geography].[Geography].[Country]"));
            Assert.Equal(new[] { "France", "Spain", "Japan" }, countries.Select(m => m.Caption));

            var children = await provider.DiscoverMembersAsync(null, Restrict(
                "LEVEL_UNIQUE_NAME", "[Geography].[Geography].[Region]", "MEMBER_UNIQUE_NAME", all[0].UniqueName));
            Assert.Equal(new[] { "France", "Spain" }, children.Select(m => m.Caption));

            // A member restriction without a level restriction is rejected.
            await Assert.ThrowsAsync<InvalidOperationException>(() => provider.DiscoverMembersAsync(null, Restrict("MEMBER_UNIQUE_NAME", all[0].UniqueName)));
        }
    }
}
