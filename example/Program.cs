/*
 * Builds an in-memory sales cube over five Sale rows, with two summed measures and a two-level
 * Geography hierarchy, hands it to a flat data provider, and prints the evaluated results to the
 * console. The discovered levels go into one cache that every axis provider shares, and the
 * discovered measures feed both the column measure list and each evaluation. The row axis is
 * evaluated first; then the first member of its first tuple is expanded through a partial axis
 * provider, printed, and merged back into the row axis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infragistics.Olap.Core;
using Infragistics.Olap.Core.Data;

// Plays the pivot grid: hands the provider its sales rows and cube, then shows a grid and one expand.
class Sale
{
    public string Region, Country, Product;
    public double Amount;
    public int Units;
}

static class Program
{
    /// <summary>
    /// Wraps a Sale key selector as a level whose member provider receives untyped items and casts
    /// each one to Sale; the caption repeats the name.
    /// </summary>
    static LevelMetadata Level(string name, Func<Sale, string> member)
    {
        return new LevelMetadata { Name = name, Caption = name, MemberProvider = item => member((Sale)item) };
    }

    static void Print(Result result)
    {
        // Column headers come from the first member of each column tuple, each right-aligned to
        // ten characters after a ten-wide blank row-header gap.
        var columns = result.Axes[0].Tuples;
        Console.WriteLine("{0,-10}{1}", "", string.Concat(columns.Select(t => $"{t.Members[0].Caption,10}")));
        var rows = result.Axes[1].Tuples;
        for (int r = 0; r < rows.Count; r++)
        {
            // Each cell is found by its ordinal r * columns.Count + c, so with two columns, row 1,
            // column 0 reads ordinal 2; a cell absent from the result prints as blank padding.
            var cells = Enumerable.Range(0, columns.Count)
                .Select(c => result.Cells.FirstOrDefault(cell => cell.CellOrdinal == r * columns.Count + c)?.Properties["FmtValue"]);
            Console.WriteLine("{0,-10}{1}", rows[r].Members[0].Caption, string.Concat(cells.Select(v => $"{v,10}")));
        }
    }

    static async Task Main()
    {
        var sales = new[]
        {
            new Sale { Region = "Europe", Country = "France", Product = "Tea", Amount = 10, Units = 1 },
            new Sale { Region = "Europe", Country = "France", Product = "Coffee", Amount = 20, Units = 2 },
            new Sale { Region = "Europe", Country = "Spain", Product = "Tea", Amount = 5, Units = 3 },
            new Sale { Region = "Asia", Country = "Japan", Product = "Coffee", Amount = 7.5, Units = 4 },
            new Sale { Region = "Asia", Country = "Japan", Product = "Tea", Amount = 2.5, Units = 5 },
        };

        var cube = new CubeMetadata { Name = "Sales", Caption = "Sales" };
        // Each aggregator sums its field over the items it receives; for the two France sales,
        // Amount gives 10 + 20 = 30 and Units gives 1 + 2 = 3.
        cube.MeasuresDimensionMetadata = new MeasuresDimensionMetadata
        {
            MeasuresMetadata = new ArrayListCollection<MeasureMetadata>
            {
                new MeasureMetadata { MeasureName = "Amount", MeasureCaption = "Amount", DisplayFormat = "0.00",
                    Aggregator = (items, cell) => items.Cast<Sale>().Sum(s => s.Amount) },
                new MeasureMetadata { MeasureName = "Units", MeasureCaption = "Units",
                    Aggregator = (items, cell) => items.Cast<Sale>().Sum(s => s.Units) },
            }
        };
        var geography = new HierarchyMetadata
        {
            Name = "Geography",
            LevelsMetadata = new ArrayListCollection<LevelMetadata> { Level("Region", s => s.Region), Level("Country", s => s.Country) }
        };
        cube.DimensionsMetadata.Add(new DimensionMetadata { Name = "Geography", HierarchiesMetadata = new ArrayListCollection<HierarchyMetadata> { geography } });

        var provider = new FlatDataProvider(sales, new DataSourceMetadata { CubeMetadata = cube });
        var cache = new CubeMetaItemsCache();
        foreach (var level in await provider.DiscoverLevelsAsync(null, null))
        {
            cache.LevelItems.Add(level);
        }
        var measures = (await provider.DiscoverMeasuresAsync(null, null)).ToList();
        var measureList = new MeasureList();
        foreach (var measure in measures)
        {
            measureList.Measures.Add(measure);
        }
        var hierarchy = (await provider.DiscoverHierarchiesAsync(null, null)).Single(h => h.Name == "Geography");
        var rowElements = new List<ICoreOlapElement> { hierarchy };

        var columns = new FlatDataAxisProvider(provider, new List<ICoreOlapElement> { measureList }, cache);
        var rows = new FlatDataAxisProvider(provider, rowElements, cache);
        Print(await provider.EvaluateResult(columns, rows, measures));

        Console.WriteLine();
        Console.WriteLine("Europe expanded:");
        // Indexing throws unless the row axis evaluated above has at least one tuple.
        var europe = rows.Axis.Tuples[0].Members[0];
        var partial = new FlatDataPartialAxisProvider(provider, rowElements, europe, cache);
        Print(await provider.EvaluateResult(columns, partial, measures));
        rows.ExtendWith(partial);
    }
}
