namespace ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods
{
    /// <summary>
    /// Starts a null-safe chain (continued with IfNotNull, If, Do ... of
    /// AdvancedLRS.Core.ExtensionMethods.Maybe).
    /// </summary>
    public static class MaybeExtensionMethods
    {
        /// <summary>
        /// Gives null when the source is null, otherwise what the evaluator returns for it.
        /// </summary>
        public static TResult Maybe<TSource, TResult>(this TSource source, System.Func<TSource, TResult> evaluator)
            where TSource : class
            where TResult : class
        {
            return source == null ? null : evaluator(source);
        }
    }
}
