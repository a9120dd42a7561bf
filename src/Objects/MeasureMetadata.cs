using System;
using System.Collections;
using Infragistics.Olap.Core.Data;

namespace Infragistics.Olap.Core
{
    /// <summary>
    /// Describes the layout of a measure.
    /// </summary> 
    internal class MeasureMetadata
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MeasureMetadata"/> class.
        /// </summary>
        public MeasureMetadata()
        {            
            // New measures aggregate by Sum unless AggregatorType is changed. Aggregator has no
            // default and stays null until a custom function is assigned, so readers must allow
            // for null.
            this.AggregatorType = AggregatorType.Sum;
        }

        /// <summary>
        /// Gets or sets the aggregating function for the measure.
        /// </summary>
        public Func<IEnumerable, CellMetadata, object> Aggregator { get; set; }

        /// <summary>
        /// Gets or sets the specification of the aggregation used for the measure
        /// </summary>
        public AggregatorType AggregatorType { get; set; }

        /// <summary>
        /// Gets or sets the display format string for the measure.
        /// </summary>
        public string DisplayFormat { get; set; }

        /// <summary>
        /// Gets or sets the name of the measure.
        /// </summary>
        public string MeasureName { get; set; }

        /// <summary>
        /// Gets or sets the display caption of the measure.
        /// </summary>
        public string MeasureCaption { get; set; }

        /// <summary>
        /// Gets or sets the display folder of the measure.
        /// </summary>
        public string DisplayFolder { get; set; }
    }
}
