using System.Collections.Generic;

namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// The measures that stand on an axis.
    /// </summary>
    internal class MeasureList : ICoreOlapElement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MeasureList"/> class.
        /// </summary>
        public MeasureList()
        {
            this.Measures = new List<Measure>();
        }

        /// <summary>
        /// Gets the unique name of the element; the measures have none.
        /// </summary>
        public string UniqueName { get; private set; }

        /// <summary>
        /// Gets the measures.
        /// </summary>
        public IList<Measure> Measures { get; private set; }
    }
}
