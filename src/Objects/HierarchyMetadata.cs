using System;
using Infragistics.Olap.Core.Data;
using Infragistics.Olap.Core;

namespace Infragistics.Olap.Core
{
    /// <summary>
    /// Describes the layout of a dimension hierarchy.
    /// </summary>
    internal class HierarchyMetadata
    {
        /// <summary>
        /// Gets or sets the name of the hierarchy.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the display name of the hierarchy.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the description of the hierarchy.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the display folder of the hierarchy.
        /// </summary>
        public string DisplayFolder { get; set; }

        /// <summary>
        /// Gets or sets the levels.
        /// </summary>
        public ArrayListCollection<LevelMetadata> LevelsMetadata { get; set; }


        /// <summary>
        /// Gets or sets the callback that provides the sort key of a member.
        /// </summary>
        public Func<Member, string, object> SortKeyCallback { get; set; }
    }
}
