using Infragistics.Olap.Core.Data;

namespace Infragistics.Olap.Core
{
    /// <summary>
    /// Describes the layout of a cube dimension.
    /// </summary>
    internal class DimensionMetadata
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DimensionMetadata"/> class.
        /// </summary>
        public DimensionMetadata()
        {
        }

        /// <summary>
        /// Gets or sets the name of the dimension.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the default hierarchy name of the dimension.
        /// </summary>
        public string DefaultHierarchy { get; set; }
        
        /// <summary>
        /// Gets or sets the display name of the dimension.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the description of the dimension.
        /// </summary>
        public string Description { get; set; }
        
        /// <summary> 
        /// Gets or sets the hierarchies.
        /// </summary>
        public ArrayListCollection<HierarchyMetadata> HierarchiesMetadata { get; set; } 
    }
}
