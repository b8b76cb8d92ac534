namespace ESRI.Solutions.Transportation.DataValidation.UI.ViewModels
{
    /// <summary>
    /// Namespace of this assembly's view models. RouteExporterController imports it but uses
    /// nothing in it, so it holds no members yet; this type only makes the namespace exist.
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGenerated]
    internal static class NamespaceDoc
    {
    }
}
