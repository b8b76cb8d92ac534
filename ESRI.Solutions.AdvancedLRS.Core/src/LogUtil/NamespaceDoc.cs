namespace ESRI.Solutions.AdvancedLRS.Core.LogUtil
{
    /// <summary>
    /// Namespace of the logging utilities. Part 002 imports it (RouteExporterController) but calls
    /// nothing in it (it logs through NLog), so it holds no members yet; this type only makes the
    /// namespace exist in the built assembly.
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGenerated]
    internal static class NamespaceDoc
    {
    }
}
