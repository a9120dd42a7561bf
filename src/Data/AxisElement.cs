using System.Collections.Generic;

namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// The members left selected on a hierarchy.
    /// </summary>
    internal class AxisElement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AxisElement"/> class.
        /// </summary>
        public AxisElement()
        {
            this.MemberNames = new List<string>();
        }

        /// <summary>
        /// Gets or sets the unique name of the hierarchy.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the unique names of the selected members.
        /// </summary>
        public IList<string> MemberNames { get; private set; }
    }
}
