/*
 * Tests the flat-data axis providers against the small sales sample that Pivot builds: expanding a
 * member, rearranging an axis, errors from a sort-key callback, and filtering by a member
 * selection. Each test starts from Pivot.Create and usually Pivot.Evaluate. The columns and rows
 * providers keep their state across the later Expand, ResetAxis and EvaluateResult calls, so the
 * expected grids depend on the order of those calls. Each grid line holds the row captions
 * followed by its cell values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infragistics.Olap.Core;
using Infragistics.Olap.Core.Data;
using Tuple = Infragistics.Olap.Core.Data.Tuple;
using Xunit;

namespace Infragistics.Olap.DataProvider.Flat.Tests
{
    public class AxisTests
    {
        [Fact]
        public async Task ExpandsAMemberAndHandsItsTuplesOn()
        {
            var pivot = await Pivot.Create();
            var (columns, rows) = await pivot.Evaluate();

            // Only the tuples added by the expand come back. Europe's children sum to its total:
            // amounts 30 + 5 = 35 and units 3 + 3 = 6.
            Assert.Equal(new[] { "France 30.00 3", "Spain 5.00 3" }, Pivot.Grid(await pivot.Expand(columns, rows, "Europe")));
            Assert.Equal(new[] { "Japan 10.00 9" }, Pivot.Grid(await pivot.Expand(columns, rows, "Asia")));

            var france = (Tuple)rows.PositionResolver.Positions.Single(p => ((Tuple)p).Members[0].Caption == "France");
            // France's 30.00 comes from the two underlying sale rows, 10 + 20.
            Assert.Equal(new[] { 10.0, 20.0 }, rows.GetTupleRowsMetadata(france).Select(r => ((Sale)r.DataItem).Amount));

            var partial = new FlatDataPartialAxisProvider(pivot.Provider, new List<ICoreOlapElement> { pivot.Geography }, france.Members[0], pivot.Cache);
            // Extending a fresh Geography axis with a partial axis rooted at France must throw,
            // not silently merge.
            Assert.Throws<InvalidOperationException>(() => pivot.Axis(pivot.Geography).ExtendWith(partial));
        }

        [Fact]
        public async Task RearrangesAnAxisKeepingExpandedMembers()
        {
            var pivot = await Pivot.Create();
            var (columns, rows) = await pivot.Evaluate();
            await pivot.Expand(columns, rows, "Europe");

            // Europe stays expanded after the rearrangement. Europe/Tea 15.00 4 is France/Tea plus
            // Spain/Tea (10 + 5 and 1 + 3). Spain has no Coffee row.
            rows.ResetAxis(new List<ICoreOlapElement> { pivot.Geography, pivot.Product });
            Assert.Equal(new[]
            {
                "Europe/Tea 15.00 4", "Europe/Coffee 20.00 2", "France/Tea 10.00 1", "France/Coffee 20.00 2",
                "Spain/Tea 5.00 3", "Asia/Tea 2.50 5", "Asia/Coffee 7.50 4",
            }, Pivot.Grid(await pivot.Provider.EvaluateResult(columns, rows, pivot.Measures)));

            rows.ResetAxis(new List<ICoreOlapElement> { pivot.Product });
            // Dropping Geography regroups the totals: Tea is 15 + 2.5 = 17.50 with 4 + 5 = 9
            // units, and Coffee is 20 + 7.5 = 27.50 with 2 + 4 = 6 units.
            Assert.Equal(new[] { "Tea 17.50 9", "Coffee 27.50 6" }, Pivot.Grid(await pivot.Provider.EvaluateResult(columns, rows, pivot.Measures)));

            var measureRows = pivot.Axis(pivot.MeasureList(), pivot.Product);
            await pivot.Provider.EvaluateResult(null, measureRows, pivot.Measures);
            measureRows.ResetAxis(new List<ICoreOlapElement> { pivot.MeasureList(), pivot.Geography, pivot.Product });
            var tuples = (await pivot.Provider.EvaluateResult(null, measureRows, pivot.Measures)).Axes[0].Tuples;
            // The measures element keeps its place as the first member of each rebuilt tuple.
            Assert.Equal("Amount/Europe/Tea", string.Join("/", tuples[0].Members.Select(m => m.Caption)));
            Assert.Equal(8, tuples.Count);

            var empty = pivot.Axis();
            // An axis with no tuples and a tuple size of 0 can still be reset and then evaluated.
            empty.Axis = new Axis(new List<Tuple>(), 0);
            empty.ResetAxis(new List<ICoreOlapElement> { pivot.Product });
            Assert.Equal(new[] { "Tea 17.50 9", "Coffee 27.50 6" }, Pivot.Grid(await pivot.Provider.EvaluateResult(columns, empty, pivot.Measures)));

            var fresh = pivot.Axis(pivot.Geography);
            fresh.ResetAxis(new List<ICoreOlapElement> { pivot.Product });
            Assert.Equal(new[] { "Tea 17.50 9", "Coffee 27.50 6" }, Pivot.Grid(await pivot.Provider.EvaluateResult(columns, fresh, pivot.Measures)));
        }

        [Fact]
        public async Task AnAxisThatFailsFaultsTheEvaluation()
        {
            var pivot = await Pivot.Create();
            var fail = true;
            // When fail is false the caption itself is the sort key. When it is true, any member
            // ordering throws.
            pivot.Geography.SortKeyCallback = (member, caption) => fail ? throw new FormatException(caption) : caption;
            // The evaluation must throw an AggregateException whose innermost exception is the
            // callback's FormatException. The 10-second WaitAsync limit turns a hang into a
            // TimeoutException, which fails the assertion.
            Func<Task, Task> faults = async (evaluation) =>
                Assert.IsType<FormatException>((await Assert.ThrowsAsync<AggregateException>(() => evaluation.WaitAsync(TimeSpan.FromSeconds(10)))).GetBaseException());

            await faults(pivot.Provider.EvaluateResult(pivot.Axis(pivot.MeasureList()), pivot.Axis(pivot.Geography), pivot.Measures));
            // The callback is switched off only long enough to build a working pivot. The expand
            // and the rearranged evaluation then hit the failing callback.
            fail = false;
            var (columns, rows) = await pivot.Evaluate();
            fail = true;
            await faults(pivot.Expand(columns, rows, "Europe"));
            rows.ResetAxis(new List<ICoreOlapElement> { pivot.Product, pivot.Geography });
            await faults(pivot.Provider.EvaluateResult(columns, rows, pivot.Measures));
        }

        [Fact]
        public async Task FiltersAnAxisBySelectedMembers()
        {
            var pivot = await Pivot.Create();
            var (columns, rows) = await pivot.Evaluate();
            await pivot.Expand(columns, rows, "Europe");
            var members = (await pivot.Provider.DiscoverMembersAsync(null, new[] { new KeyValueItem { Key = "HIERARCHY_UNIQUE_NAME", Value = pivot.Geography.UniqueName } }))
                .ToDictionary(m => m.Caption, m => m.UniqueName);

            Func<string[], Task<string[]>> select = async (captions) =>
            {
                var selection = new AxisElement { Name = pivot.Geography.UniqueName };
                foreach (var caption in captions)
                {
                    // Captions map to unique names. A string that matches no caption is passed
                    // through unchanged, so an unknown unique name can reach UpdateSelection.
                    selection.MemberNames.Add(members.TryGetValue(caption, out var name) ? name : caption);
                }
                pivot.Provider.UpdateSelection(new List<AxisElement> { selection });
                // The metadata of both axes is reset so that the new selection is applied on the
                // next evaluation.
                columns.ResetAxisMetadata();
                rows.ResetAxisMetadata();
                return Pivot.Grid(await pivot.Provider.EvaluateResult(columns, rows, pivot.Measures));
            };

            // Europe shows only its selected child France (30.00 3), not its full total. The
            // unknown Nowhere member produces no row.
            Assert.Equal(new[] { "Europe 30.00 3", "France 30.00 3", "Asia 10.00 9" }, await select(new[] { "France", "Asia", "[Geography].[Geography].[Region].&[Nowhere]" }));
            Assert.Equal(new[] { "Europe 35.00 6", "France 30.00 3", "Spain 5.00 3", "Asia 10.00 9" }, await select(new[] { "Europe", "Asia" }));
            // Selecting only Spain drops Asia, and Europe reduces to Spain's 5.00 3.
            Assert.Equal(new[] { "Europe 5.00 3", "Spain 5.00 3" }, await select(new[] { "Spain" }));
        }
    }
}
