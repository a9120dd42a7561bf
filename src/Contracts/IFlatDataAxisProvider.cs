using Infragistics.Olap.Core.Data;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Infragistics.Olap.Core
{
    /// <summary>
    /// A provider of a flat data source axis.
    /// </summary>
    internal interface IFlatDataAxisProvider
    {
        /// <summary>
        /// Generates generic axis based on the measures of the cube.
        /// </summary>
        ///
        /// <returns>Axis object</returns>
        Task<Axis> GenerateAxis(string axisName);

        /// <summary>
        /// Axis object
        /// </summary> 
        Axis Axis { get;}

        /// <summary>
        /// Returns the list of RowMetadata associated with a given Tuple.
        /// </summary>
        /// <param name="tuple"></param>
        /// <returns>List of RowMetadata</returns>
        IList<RowMetadata> GetTupleRowsMetadata(Tuple tuple);
    }
}
