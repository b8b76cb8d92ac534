namespace ESRI.Solutions.AdvancedLRS.Core.DAL.Transactions
{
    /// <summary>
    /// Namespace of the data-access transactions. Part 002 imports it (RouteExporterController) but
    /// calls nothing in it that is not declared elsewhere, so it holds no members yet; this type
    /// only makes the namespace exist in the built assembly.
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGenerated]
    internal static class NamespaceDoc
    {
    }
}
