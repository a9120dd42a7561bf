using System.Collections.Generic;

namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// A cell of a result.
    /// </summary>
    internal class Cell
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Cell"/> class.
        /// </summary>
        public Cell()
        {
            this.Properties = new Dictionary<string, object>();
        }

        /// <summary>
        /// Gets or sets the ordinal of the cell: row index * columns count + column index.
        /// </summary>
        public int CellOrdinal { get; set; }

        /// <summary>
        /// Gets the properties of the cell, such as Value and FmtValue.
        /// </summary>
        public IDictionary<string, object> Properties { get; private set; }
    }
}
