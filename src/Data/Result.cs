using System.Collections.Generic;

namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// The result of an evaluation: its axes and cells.
    /// </summary>
    internal class Result
    {
        /// <summary>
        /// Gets or sets the axes of the result.
        /// </summary>
        public IList<Axis> Axes { get; set; }

        /// <summary>
        /// Gets or sets the cells of the result.
        /// </summary>
        public IList<Cell> Cells { get; set; }

        /// <summary>
        /// Gets or sets whether the result has no axes and no cells.
        /// </summary>
        public bool IsEmpty { get; set; }
    }
}
