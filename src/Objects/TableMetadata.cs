using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace Infragistics.Olap.Core
{
    /// <summary>
    /// A temporary miror Flat Data source that cashes metadata over the one from data space and manages data rows.
    /// </summary>
    internal class TableMetadata
    {
        private IList<string> _levelKeys;
        private RowMetadata[] _dataRowsMetadata;
        private IList<RowMetadata> _dataRowsMetadataList;
        private int _size;

        /// <summary>
        /// Initialize a new instance of <see cref="TableMetadata"/> with the given ItemsSource.
        /// </summary>
        /// <param name="itemsSource"></param>
        public TableMetadata(IEnumerable itemsSource)
        {
            // Rows are counted first so the array is sized once. A source that is not an IList is
            // enumerated twice, once to count and once to build the rows.
            int numRows = 0;

            IList list = itemsSource as IList;

            if (list != null)
            {
                numRows = list.Count;
            }
            else
            {
                foreach (var item in itemsSource)
                {
                    numRows++;
                }
            }

            this._dataRowsMetadataList = new List<RowMetadata>();
            this._dataRowsMetadata = new RowMetadata[numRows];

            foreach (var item in itemsSource)
            {
                RowMetadata dataRow = new RowMetadata(item);
                // AddRowMetadata fills only the array and advances _size. The list is appended
                // separately right after, so both keep the same order.
                this.AddRowMetadata(dataRow);
                this._dataRowsMetadataList.Add(dataRow);
            }

            this._levelKeys = new List<string>();
        }

        /// <summary>
        /// Returns the list of RowMatadata.
        /// </summary>
        public IList<RowMetadata> RowsMetadataList
        {
            get
            {
                return this._dataRowsMetadataList;
            }
        }

        /// <summary>
        /// Returns the list of RowMetadata
        /// </summary>
        RowMetadata[] RowsMetadata
        {
            get
            {
                return this._dataRowsMetadata;
            }
        }

        /// <summary>
        /// Returns the number of rows
        /// </summary>
        public int RowsCount
        {
            get { return this._size; }
        }

        /// <summary>
        ///  Adds DataRow(RowMetadata) to the list of Metadata.
        /// </summary>
        /// <param name="rowMetadata"></param>
        public void AddRowMetadata(RowMetadata rowMetadata)
        {
            // When the array is full it grows by one slot before the write, so _size never exceeds
            // the array length.
            if (this._size == this._dataRowsMetadata.Length)
            {
                this.IncreaseCapacity();
            }
            this._dataRowsMetadata[this._size++] = rowMetadata;
        }

        /// <summary>
        ///  Inserts DataRow(RowMetadata) to a specified index in the list of Metadata.
        /// </summary>
        /// <param name="index">Specifies the index where row will be inserted in collection.</param>
        /// <param name="rowMetadata">Data is to be inserted.</param>
        public void Insert(int index, RowMetadata rowMetadata)
        {
            if (this._size == this._dataRowsMetadata.Length)
            {
                this.IncreaseCapacity();
            }
            // Shifts the entries at index and after one slot to the right. Index must be between 0
            // and RowsCount, or Array.Copy throws.
            Array.Copy(_dataRowsMetadata, index, _dataRowsMetadata, index + 1, _size - index);
            _dataRowsMetadata[index] = rowMetadata;
            // Unlike AddRowMetadata, Insert also updates RowsMetadataList at the same index.
            _dataRowsMetadataList.Insert(index, rowMetadata);
            _size++;
        }

        /// <summary>
        /// Removes DataRow(RowMetadata) at a spesified index.
        /// </summary>
        /// <param name="index">Specifies the index from wich the row is removed.</param>
        public void RemoveAt(int index)
        {
            // Both RemoveAt and Insert keep the array and RowsMetadataList aligned by index.
            _size--;
            Array.Copy(_dataRowsMetadata, index + 1, _dataRowsMetadata, index, _size - index);
            // The array is shrunk to exactly RowsCount, so the next add or insert has to grow it
            // again.
            Array.Resize(ref _dataRowsMetadata, _size);
            _dataRowsMetadataList.RemoveAt(index);

        }

        /// <summary>
        /// Grows by a single slot, so every append past the initial size copies the whole array.
        /// For example, a size of 3 becomes a length of 4.
        /// </summary>
        private void IncreaseCapacity()
        {
            RowMetadata[] newArr = new RowMetadata[_size + 1];
            Array.Copy(this._dataRowsMetadata, 0, newArr, 0, this._size);
            this._dataRowsMetadata = newArr;
        }
    }
}
