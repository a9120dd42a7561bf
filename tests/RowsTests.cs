/*
 * Tests the row bookkeeping under the flat provider and its formatting helpers. A TableMetadata
 * must keep its row count in step with inserts and removals. A DataMemberMetadata must hide rows
 * that are held by a filter. FormatNumericValue must format only numeric values.
 */
using System;
using Infragistics.Olap.Core;
using Infragistics.Olap.Core.Data;
using Xunit;

namespace Infragistics.Olap.DataProvider.Flat.Tests
{
    public class RowsTests
    {
        [Fact]
        public void TableKeepsCountOfInsertedAndRemovedRows()
        {
            var table = new TableMetadata(Pivot.Sales());
            Assert.Equal(5, table.RowsCount);
            var first = new RowMetadata(new Sale());
            var last = new RowMetadata(new Sale());
            // Inserting at index 2 and then at 6 (the end) brings 5 rows to 7. RemoveAt(0) then
            // shifts each row down one, so first moves to index 1 and last to index 5.
            table.Insert(2, first);
            table.Insert(6, last);
            Assert.Equal(7, table.RowsCount);
            table.RemoveAt(0);
            Assert.Equal(6, table.RowsCount);
            Assert.Equal(6, table.RowsMetadataList.Count);
            Assert.Same(first, table.RowsMetadataList[1]);
            Assert.Same(last, table.RowsMetadataList[5]);
        }

        [Fact]
        public void MemberRowsLeaveOutRowsExcludedByAFilter()
        {
            var member = new DataMemberMetadata(new Member(), "&[Europe]", 0, 1);
            var kept = new RowMetadata(new Sale());
            var filtered = new RowMetadata(new Sale());
            member.AddDataRow(kept);
            member.AddDataRow(filtered);
            // Filter sources are counted: after two adds and one remove the row is still excluded.
            // Only the second remove brings it back into RelevantMetadataItems.
            filtered.AddFilterSource();
            filtered.AddFilterSource();
            filtered.RemoveFilterSource();
            Assert.Equal(new[] { kept }, member.RelevantMetadataItems);
            filtered.RemoveFilterSource();
            Assert.Equal(2, member.RelevantMetadataItems.Count);

            Assert.True(member.RemoveDataRow(kept));
            // Removing a row that is already gone returns false. RowsMetadata still lists the
            // filtered row, because only RelevantMetadataItems applies the filter.
            Assert.False(member.RemoveDataRow(kept));
            Assert.Equal(new[] { filtered }, member.RowsMetadata);
        }

        private enum Size { Small, Large }

        [Fact]
        public void FormatsNumbersOnly()
        {
            Assert.Equal("7.50", FlatDataProvider.Utils.FormatNumericValue("0.00", 7.5));
            // An enum is formatted through its underlying value: Large is 1, so "00" gives "01".
            Assert.Equal("01", FlatDataProvider.Utils.FormatNumericValue("00", Size.Large));
            Assert.Equal("7.5", FlatDataProvider.Utils.FormatNumericValue(null, 7.5m));
            // Null and DBNull both give an empty string, and a non-numeric value such as "Tea"
            // comes back unchanged.
            Assert.Equal(string.Empty, FlatDataProvider.Utils.FormatNumericValue("0.00", null));
            Assert.Equal(string.Empty, FlatDataProvider.Utils.FormatNumericValue("0.00", DBNull.Value));
            Assert.Equal("Tea", FlatDataProvider.Utils.FormatNumericValue("0.00", "Tea"));

            Type underlying;
            // A nullable numeric type counts as numeric, and its underlying type is reported
            // through the out parameter.
            Assert.True(FlatDataProvider.Utils.IsNumericType(typeof(long?), out underlying));
            Assert.Equal(typeof(long), underlying);
            Assert.False(FlatDataProvider.Utils.IsNumericType(typeof(DateTime)));
        }
    }
}
