namespace ESRI.Solutions.Transportation.DataValidation.Core.ExtensionMethods
{
    /// <summary>
    /// Namespace of this library's extension methods. Part 002 imports it (LinearEventGapController)
    /// but calls nothing in it that is not declared elsewhere, so it holds no members yet; this
    /// type only makes the namespace exist in the built assembly.
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGenerated]
    internal static class NamespaceDoc
    {
    }
}
