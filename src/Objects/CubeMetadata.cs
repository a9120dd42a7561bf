using Infragistics.Olap.Core.Data;

namespace Infragistics.Olap.Core
{
    /// <summary>
    /// Describes the layout of a cube.
    /// </summary>
    internal class CubeMetadata
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CubeMetadata"/> class.
        /// </summary>
        public CubeMetadata()
        {
            // Dimensions start as an empty collection, so callers can add to it without a null
            // check. MeasuresDimensionMetadata has no default and stays null until it is set.
            this.DimensionsMetadata = new ArrayListCollection<DimensionMetadata>();
        }

        /// <summary>
        /// Gets or sets the name of the cube.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the display name of the cube.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the description of the cube.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the measures dimension.
        /// </summary>
        public MeasuresDimensionMetadata MeasuresDimensionMetadata { get; set; }
        
        /// <summary>
        /// Gets or sets the dimensions in the cube.
        /// </summary>
        public ArrayListCollection<DimensionMetadata> DimensionsMetadata { get; set; }      
    }
}
