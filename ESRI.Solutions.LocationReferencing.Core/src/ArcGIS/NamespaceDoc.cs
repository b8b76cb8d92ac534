namespace ESRI.Solutions.LocationReferencing.Core.ArcGIS
{
    /// <summary>
    /// Namespace of this library for code on the host's ArcGIS types. Part 002 imports it
    /// (LinearEventGapController, RouteExporterController) but calls nothing in it that is not
    /// declared elsewhere, so it holds no members yet; this type only makes the namespace exist
    /// in the built assembly.
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGenerated]
    internal static class NamespaceDoc
    {
    }
}
