/*
 * Builds the test setup for the flat data provider: five sales, a cube with two measures and two
 * dimensions, and a provider over them. Create fills the levels cache, the measures and the
 * hierarchies that Axis, MeasureList, Geography and Product read afterwards, so it must finish
 * before any of these is used. Grid flattens a Result into one string per row. Evaluate and Expand
 * mimic a grid that evaluates once and then expands a row member into a partial axis.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infragistics.Olap.Core;
using Infragistics.Olap.Core.Data;

namespace Infragistics.Olap.DataProvider.Flat.Tests
{
    public class Sale
    {
        public string Region { get; set; }
        public string Country { get; set; }
        public string Product { get; set; }
        public double Amount { get; set; }
        public int Units { get; set; }
    }

    /// <summary>
    /// The caller of the tests: the sales, their cube, the levels cache and the measures.
    /// </summary>
    internal class Pivot
    {
        /// <summary>
        /// The totals the tests expect come from these rows: Europe has Amount 35 and Units 6, Asia
        /// has Amount 10 and Units 9, and the Amount total is 45.
        /// </summary>
        public static Sale[] Sales()
        {
            return new[]
            {
                new Sale { Region = "Europe", Country = "France", Product = "Tea", Amount = 10, Units = 1 },
                new Sale { Region = "Europe", Country = "France", Product = "Coffee", Amount = 20, Units = 2 },
                new Sale { Region = "Europe", Country = "Spain", Product = "Tea", Amount = 5, Units = 3 },
                new Sale { Region = "Asia", Country = "Japan", Product = "Coffee", Amount = 7.5, Units = 4 },
                new Sale { Region = "Asia", Country = "Japan", Product = "Tea", Amount = 2.5, Units = 5 },
            };
        }

        /// <summary>
        /// When amount is null, Amount falls back to summing Sale.Amount. A custom delegate lets a
        /// test control each cell's value, and the CellMetadata argument tells it which cell is
        /// being computed.
        /// </summary>
        public static CubeMetadata Cube(Func<IEnumerable, CellMetadata, object> amount = null)
        {
            var cube = new CubeMetadata { Name = "Sales", Caption = "Sales" };
            cube.MeasuresDimensionMetadata = new MeasuresDimensionMetadata
            {
                MeasuresMetadata = new ArrayListCollection<MeasureMetadata>
                {
                    new MeasureMetadata { MeasureName = "Amount", MeasureCaption = "Amount", DisplayFormat = "0.00",
                        Aggregator = amount ?? ((items, cell) => items.Cast<Sale>().Sum(s => s.Amount)) },
                    new MeasureMetadata { MeasureName = "Units", MeasureCaption = "Units",
                        Aggregator = (items, cell) => items.Cast<Sale>().Sum(s => s.Units) },
                }
            };
            // Geography has two levels, Region above Country, and Product has one.
            cube.DimensionsMetadata.Add(Dimension("Geography", Level("Region", s => s.Region), Level("Country", s => s.Country)));
            cube.DimensionsMetadata.Add(Dimension("Product", Level("Product", s => s.Product)));
            return cube;
        }

        private static DimensionMetadata Dimension(string name, params LevelMetadata[] levels)
        {
            // The hierarchy takes the dimension's name, and the Geography and Product lookups
            // below expect that name repeated in the unique name.
            var hierarchy = new HierarchyMetadata { Name = name, Caption = name, LevelsMetadata = new ArrayListCollection<LevelMetadata>() };
            hierarchy.LevelsMetadata.AddRange(levels);
            return new DimensionMetadata { Name = name, Caption = name, HierarchiesMetadata = new ArrayListCollection<HierarchyMetadata> { hierarchy } };
        }

        private static LevelMetadata Level(string name, Func<Sale, string> member)
        {
            // Each item is cast to Sale, so the provider must be given Sale objects.
            return new LevelMetadata { Name = name, Caption = name, MemberProvider = item => member((Sale)item) };
        }

        public static async Task<Pivot> Create(Func<IEnumerable, CellMetadata, object> amount = null)
        {
            var pivot = new Pivot();
            pivot.Provider = new FlatDataProvider(Sales(), new DataSourceMetadata { CubeMetadata = Cube(amount) });
            // The discovered levels go into Cache, which every axis built by Axis receives, so the
            // cache must be filled before any axis is made.
            foreach (var level in await pivot.Provider.DiscoverLevelsAsync(null, null))
            {
                pivot.Cache.LevelItems.Add(level);
            }
            pivot.Measures = (await pivot.Provider.DiscoverMeasuresAsync(null, null)).ToList();
            pivot.Hierarchies = (await pivot.Provider.DiscoverHierarchiesAsync(null, null)).ToList();
            return pivot;
        }

        public FlatDataProvider Provider { get; private set; }
        public CubeMetaItemsCache Cache { get; } = new CubeMetaItemsCache();
        public IList<Measure> Measures { get; private set; }
        public IList<Hierarchy> Hierarchies { get; private set; }

        /// <summary>
        /// Single throws if discovery produced no hierarchy with this unique name or more than one.
        /// </summary>
        public Hierarchy Geography { get { return Hierarchies.Single(h => h.UniqueName == "[Geography].[Geography]"); } }
        public Hierarchy Product { get { return Hierarchies.Single(h => h.UniqueName == "[Product].[Product]"); } }

        public MeasureList MeasureList()
        {
            var list = new MeasureList();
            foreach (var measure in Measures)
            {
                list.Measures.Add(measure);
            }
            return list;
        }

        /// <summary>
        /// Each call makes a new axis provider that shares this Provider and Cache.
        /// </summary>
        public FlatDataAxisProvider Axis(params ICoreOlapElement[] elements)
        {
            return new FlatDataAxisProvider(Provider, elements, Cache);
        }

        /// <summary>
        /// Each row of the grid: the captions of its tuple, then each cell's FmtValue ("-" for no cell).
        /// </summary>
        public static string[] Grid(Result result)
        {
            // Cells are laid out row by row, so row r and column c have ordinal r*columns + c. For
            // example, with two measures on columns, Asia's Units is ordinal 1*2+1 = 3.
            var columns = result.Axes[0].Tuples.Count;
            // Multi-member tuples join their captions with "/". A cell that is missing, or has a
            // null FmtValue, prints "-".
            return result.Axes[1].Tuples.Select((tuple, r) =>
                string.Join("/", tuple.Members.Select(m => m.Caption)) + string.Concat(Enumerable.Range(0, columns).Select(c =>
                    " " + (result.Cells.FirstOrDefault(cell => cell.CellOrdinal == r * columns + c)?.Properties["FmtValue"] ?? "-"))))
                .ToArray();
        }

        /// <summary>
        /// Measures on columns, Geography on rows, evaluated once.
        /// </summary>
        public async Task<(FlatDataAxisProvider Columns, FlatDataAxisProvider Rows)> Evaluate()
        {
            var columns = Axis(MeasureList());
            var rows = Axis(Geography);
            // The result is discarded: only the evaluated axis providers are returned, for use
            // with Expand.
            await Provider.EvaluateResult(columns, rows, Measures);
            return (columns, rows);
        }

        /// <summary>
        /// Expands the member of the rows axis that has the caption, as the grid does, and hands the tuples on.
        /// </summary>
        public async Task<Result> Expand(FlatDataAxisProvider columns, FlatDataAxisProvider rows, string caption)
        {
            // Searches the members of all row tuples and takes the first one with the caption;
            // First throws if none matches.
            var member = rows.Axis.Tuples.SelectMany(t => t.Members).First(m => m.Caption == caption);
            var partial = new FlatDataPartialAxisProvider(Provider, new List<ICoreOlapElement> { Geography }, member, Cache);
            // Only the partial axis is evaluated against the columns, so the returned Result
            // covers the expanded member, not the whole rows axis.
            var result = await Provider.EvaluateResult(columns, partial, Measures);
            // The rows axis is extended only after the partial axis has been evaluated.
            rows.ExtendWith(partial);
            return result;
        }
    }
}
