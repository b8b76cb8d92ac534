namespace ESRI.Solutions.Transportation.DataValidation.Core.Utils
{
    /// <summary>
    /// Namespace of this library's utilities. Part 002 imports it (RouteExporterController) but calls
    /// nothing in it that is not declared elsewhere, so it holds no members yet; this type only
    /// makes the namespace exist in the built assembly.
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGenerated]
    internal static class NamespaceDoc
    {
    }
}
