/*
 * Checks FlatDataProvider.EvaluateResult on the five sales from Pivot by turning each result into
 * text rows with Pivot.Grid. The tests cover measures on columns, measures on rows, no axes at
 * all, and an Amount aggregator that returns null for one cell.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Infragistics.Olap.DataProvider.Flat.Tests
{
    public class EvaluateTests
    {
        [Fact]
        public async Task EvaluatesMeasuresByRegion()
        {
            var pivot = await Pivot.Create();
            var result = await pivot.Provider.EvaluateResult(pivot.Axis(pivot.MeasureList()), pivot.Axis(pivot.Geography), pivot.Measures);
            // Europe has Amount 10+20+5 = 35, shown in its 0.00 format, and Units 1+2+3 = 6. Asia
            // has Amount 7.5+2.5 = 10 and Units 4+5 = 9.
            Assert.Equal(new[] { "Europe 35.00 6", "Asia 10.00 9" }, Pivot.Grid(result));
            Assert.False(result.IsEmpty);
        }

        [Fact]
        public async Task WithNoAxesGivesTheGrandTotalOfTheFirstMeasure()
        {
            var pivot = await Pivot.Create();
            var result = await pivot.Provider.EvaluateResult(null, null, pivot.Measures);
            Assert.Empty(result.Axes);
            // The Amount total over all five sales is 35+10 = 45.
            Assert.Equal(45.0, result.Cells.Single().Properties["Value"]);
            Assert.Equal("45", result.Cells.Single().Properties["FmtValue"]);
        }

        [Fact]
        public async Task MeasuresMayStandOnRows()
        {
            var pivot = await Pivot.Create();
            var result = await pivot.Provider.EvaluateResult(pivot.Axis(pivot.Geography), pivot.Axis(pivot.MeasureList()), pivot.Measures);
            Assert.Equal(new[] { "Amount 35.00 10.00", "Units 6 9" }, Pivot.Grid(result));
        }

        [Fact]
        public async Task AnAggregatorThatReturnsNullLeavesItsCellOut()
        {
            // RowIndex 0 is the Europe row, so only Europe's Amount gets no cell and Grid prints
            // "-" for it, while Asia's Amount is the fixed 1.5, shown as 1.50.
            var pivot = await Pivot.Create((items, cell) => cell.RowIndex == 0 ? null : (object)1.5);
            var result = await pivot.Provider.EvaluateResult(pivot.Axis(pivot.MeasureList()), pivot.Axis(pivot.Geography), pivot.Measures);
            Assert.Equal(new[] { "Europe - 6", "Asia 1.50 9" }, Pivot.Grid(result));
        }
    }
}
