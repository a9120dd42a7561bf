using System.Collections.Generic;

namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// A list of metadata items.
    /// </summary>
    internal class ArrayListCollection<T> : List<T>
    {
    }
}
