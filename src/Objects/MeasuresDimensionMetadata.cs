using Infragistics.Olap.Core.Data;
using Infragistics.Olap.Core;

namespace Infragistics.Olap.Core
{
    /// <summary>
    /// Describes the layout of a cubes' measures dimension.
    /// </summary>
    internal class MeasuresDimensionMetadata
    {       
        /// <summary>
        /// Gets or sets the display name of the measures dimension.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the name of the measures dimension.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the measures in the cube.
        /// </summary>
        public ArrayListCollection<MeasureMetadata> MeasuresMetadata { get; set; }
    }
}
