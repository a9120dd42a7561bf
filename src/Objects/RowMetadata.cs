using System.Collections.Generic;
using System.Linq;
using Infragistics.Olap.Core.Data;

namespace Infragistics.Olap.Core
{
    /// <summary>
    /// A helper class to operate with data rows from a flat data source which are used to generate <see cref="Axis"/>.
    /// </summary>
    internal class RowMetadata
    {
        private IDictionary<string, int> _levelKeyMemberValues;
        private int _filterSourcesCount;

        /// <summary>
        /// Initialize a new instance of <see cref="RowMetadata"/> with the given data item.
        /// </summary>
        /// <param name="dataItem"></param>
        public RowMetadata(object dataItem)
        {
            this._levelKeyMemberValues = new Dictionary<string, int>();
            this._filterSourcesCount = 0;
            this.IsExcluded = false;
            this.DataItem = dataItem;
        }

        /// <summary>
        /// Add a memeber to the list of unique member values associated with the row.
        /// </summary>
        /// <param name="levelKey">Alocates member value in the row.</param>
        /// <param name="memberId">Specified member in  the row.</param>
        public void AddMemberValue(string levelKey, int memberId)
        {
            // The first member id stored for a level wins. Later calls with the same key are
            // ignored and do not overwrite it.
            if (this._levelKeyMemberValues.ContainsKey(levelKey))
            {
                return;
            }

            this._levelKeyMemberValues[levelKey] = memberId;   
        }

        /// <summary>
        /// Returns the member of a particular level alocated in row.
        /// </summary>
        /// <param name="levelKey">Specifies the key of the level </param>
        /// <returns>Returns a Member_Id.</returns>
        public int GetMemberId(string levelKey)
        {
            // An unknown level key yields 0, the default int, so a stored id of 0 cannot be told
            // apart from a missing key.
            int memberId;
            this._levelKeyMemberValues.TryGetValue(levelKey, out memberId);
            return memberId;
        }

        /// <summary>
        /// Counts the found for each filters that shows if the row satisfies the filters.
        /// </summary>
        public void AddFilterSource()
        {
            // Each filter source that rejects this row adds one, and the row is excluded as soon
            // as any source is counted.
            this._filterSourcesCount++;
            this.IsExcluded = true;
        }

        /// <summary>
        /// Removes a found from the counter for each filters that shows if the row satisfies the filters.
        /// </summary>
        public void RemoveFilterSource()
        {
            // The row is included again only when the count drops to zero or below. For example,
            // after two adds and one remove the count is 1 and the row stays excluded.
            this._filterSourcesCount--;

            if (this._filterSourcesCount > 0)
            {
                this.IsExcluded = true;
            }
            else
            {
                this.IsExcluded = false;
            }

        }

        /// <summary>
        /// Value of the row cell.
        /// </summary>
        public object DataItem { get; private set; }

        /// <summary>
        /// Shows if this row satisfies the filters.
        /// </summary>
        public bool IsExcluded { get; private set; }
    }
}
