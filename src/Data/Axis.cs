using System.Collections.Generic;

namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// An axis of a result: its tuples of members.
    /// </summary>
    internal class Axis
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Axis"/> class.
        /// </summary>
        /// <param name="tuples">The tuples of the axis.</param>
        /// <param name="tupleSize">The number of members in each tuple.</param>
        public Axis(IList<Tuple> tuples, int tupleSize)
        {
            this.Tuples = tuples;
        }

        /// <summary>
        /// Gets or sets the name of the axis.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the tuples of the axis.
        /// </summary>
        public IList<Tuple> Tuples { get; private set; }
    }
}
