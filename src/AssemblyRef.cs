using System;

/// <summary>
/// Disable Documentation comment warnings for this file only.
/// </summary>
#pragma warning disable 1591	// Disabled warning C1591: Missing XML comment for publicly visible type or member 'Type_or_Member'
#pragma warning disable 1572	// Disabled warning C1572: XML comment has a param tag for 'X', but there is no parameter by that name
#pragma warning disable 1573	// Disabled warning C1573: Parameter 'X' has no matching param tag in the XML comment for 'Y'
#pragma warning disable 1587	// Disabled warning C1587: XML comment is not placed on a valid language element
#pragma warning disable 1712    // Disabled warning C1712: Type parameter 'TKey' has no matching typeparam tag in the XML comment for 'CollectionBase<TKeyIn, TElementIn>'
#pragma warning disable 618     // Disabled warning C0618: Member is obsolete

/// <summary>
/// AssemblyRef class
/// </summary>
internal class AssemblyRef
{
    /// <summary>
    /// Name of base class with resources
    /// </summary>
    public const    string  BaseResourceName = "Infragistics.Olap.Core.strings";

    /// <summary>
    /// The prefix is joined into both AssemblyName and AssemblyProduct, so changing it renames both
    /// at once.
    /// </summary>
    internal const string AssemblyPrefix            = "Fensarix";
    /// <summary>
    /// Built by const concatenation, so the full name is fixed at compile time.
    /// </summary>
    internal const string AssemblyName              = AssemblyPrefix + ".Olap.DataProvider.Flat.v22.2";
    internal const string AssemblyProduct           = AssemblyPrefix + ".Olap.DataProvider.Flat";
    internal const string AssemblyDescriptionBase   = "Infragistics OLAP DataProvider.Flat class library";
    /// <summary>
    /// A fixed literal, not taken from the active build configuration.
    /// </summary>
    internal const string Configuration = "Release";
    
    internal const string ProductTitleSuffix = "";
}
