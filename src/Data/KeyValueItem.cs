namespace Infragistics.Olap.Core.Data
{
    /// <summary>
    /// A named value, such as a restriction of a discover request.
    /// </summary>
    internal class KeyValueItem
    {
        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public string Value { get; set; }
    }
}
