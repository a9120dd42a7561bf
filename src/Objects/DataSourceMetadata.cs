/*
 * Wraps a data source's cube metadata, which starts out null.
 */
using Infragistics.Olap.Core.Data;

namespace Infragistics.Olap.Core
{
    internal class DataSourceMetadata
    {        
        public CubeMetadata CubeMetadata { get; set; }        
    }
}
