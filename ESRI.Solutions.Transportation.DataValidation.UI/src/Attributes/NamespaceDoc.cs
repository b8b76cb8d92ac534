namespace ESRI.Solutions.Transportation.DataValidation.UI.Attributes
{
    /// <summary>
    /// Namespace of this assembly's attributes. MeasureTranslator imports it but uses nothing in it,
    /// so it holds no members yet; this type only makes the namespace exist.
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGenerated]
    internal static class NamespaceDoc
    {
    }
}
