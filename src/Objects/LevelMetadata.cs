using System;

namespace Infragistics.Olap.Core
{
    /// <summary>
    /// Describes the layout of a dimension hierarchy level.
    /// </summary>
    internal class LevelMetadata
    {
        /// <summary>
        /// Gets or sets the name of the level.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the display name of the level.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the lambda expression that provides the caption of levels in a flat data source.
        /// </summary>
        public Func<object, string> MemberProvider { get; set; }
    }
}
