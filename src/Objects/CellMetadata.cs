using System.Collections;
namespace Infragistics.Olap.Core
{
    /// <summary>
    /// Describes the purpose of each cell in the cells table with respect to the rows and columns of
    /// dimension member tuples.
    /// </summary>
    public class CellMetadata
    {
        /// <summary>
        /// Creates a new <see cref="CellMetadata"/> object to be used in the
        /// cells table for each cell.
        /// </summary>
        /// <param name="rowIndex">Specifies the row index of the cell.</param>
        /// <param name="columnIndex">Specifies the column index of the cell.</param>
        /// <param name="cellOrdinal">Specifies the unique ordinal value of the cell in the cells 2d array.</param>
        /// <param name="measureIndex">Specifies the cell index of the column tuple array.</param>
        /// <param name="rowTuples">Specifies the row dimension member tuples relevant for the cell.</param>
        /// <param name="columnTuples">Specifies the column dimension member tuples relevant for the cell.</param>
        /// <param name="measures">Specifies the measures in the cell. This array will be either empty or contain 1 measure if the MeasureIndex >= 0.</param>        
        public CellMetadata(int rowIndex, int columnIndex, int cellOrdinal, int measureIndex, ArrayList rowTuples, ArrayList columnTuples, ArrayList measures)
        {
            // No argument is checked, so the indices may be any int and the lists may be null.
            this.RowIndex = rowIndex;
            this.ColumnIndex = columnIndex;
            this.CellOrdinal = cellOrdinal;
            // A MeasureIndex of -1 stands for the empty-tuple column case, so code that indexes
            // measures with it must test for -1 first. Any other negative value is accepted here
            // unchanged.
            this.MeasureIndex = measureIndex;
            // The three lists are stored by reference, not copied. Later changes the caller makes
            // to them show through RowTuples, ColumnTuples and Measures.
            this.RowTuples = rowTuples;
            this.ColumnTuples = columnTuples;
            this.Measures = measures;            
        }

        /// <summary>
        /// Gets the row tuple index in the axis this cell is in.
        /// </summary>
        public int RowIndex { get; private set; }

        /// <summary>
        /// Gets the column tuple index in the axis this cell is in.
        /// </summary>
        public int ColumnIndex { get; private set; }

        /// <summary>
        /// Gets the cell ordinal of the cell.
        /// </summary>
        public int CellOrdinal { get; private set; }

        /// <summary>
        /// Gets the index of the measure in this cell. This value will be -1 for the case when the cell is for a column tuple array that contains 1 empty tuple in it.
        /// </summary>
        public int MeasureIndex { get; private set; }

        /// <summary>
        /// Gets an array of <see cref="Member"/> tuples for the row axis.
        /// </summary>
        public ArrayList RowTuples { get; private set; }

        /// <summary>
        /// Gets an array of <see cref="Member"/> tuples for the column axis.
        /// </summary>
        public ArrayList ColumnTuples { get; private set; }

        /// <summary>
        /// Gets an array of measures for this cell. This array will either be empty or contain 1 measure if the MeasureIndex >= 0.
        /// </summary>
        public ArrayList Measures { get; private set; }
    }
}
