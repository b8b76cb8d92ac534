namespace ESRI.Solutions.LocationReferencing.Core.ExtensionMethods
{
    /// <summary>
    /// Namespace of this library's extension methods. Part 005 imports it (MapExtensionMethods)
    /// but calls nothing in it that is not declared elsewhere, so it holds no members yet; this
    /// type only makes the namespace exist in the built assembly.
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGenerated]
    internal static class NamespaceDoc
    {
    }
}
