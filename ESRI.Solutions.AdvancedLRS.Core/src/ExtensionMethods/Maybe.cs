/*
 * Null-propagating helpers that chain calls on a value or sequence and return null or a fallback
 * instead of throwing on a null source. The single-value overloads need reference types so that
 * null can be returned.
 */
using System.Collections.Generic;
using System.Linq;

namespace ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods
{
    public static class Maybe
    {
        /// <summary>
        /// A null action also yields null rather than throwing.
        /// </summary>
        public static TResult IfNotNull<TSource, TResult>(this TSource source, System.Func<TSource, TResult> action)
            where TSource : class
            where TResult : class
        {
            return source is null || action is null ? null : action(source);
        }

        /// <summary>
        /// Returns null for a null source. Otherwise the projection is deferred until the result is
        /// enumerated.
        /// </summary>
        public static IEnumerable<TResult> IfNotNull<TSource, TResult>(this IEnumerable<TSource> source, System.Func<TSource, TResult> selector)
        {
            return source?.Select(selector);
        }

        /// <summary>
        /// Only the source is checked for null, so a null condition throws for a non-null source.
        /// </summary>
        public static TSource If<TSource>(this TSource source, System.Predicate<TSource> condition) where TSource : class
        {
            return source is null ? null : (condition(source) ? source : null);
        }

        public static TResult Select<TSource, TResult>(this TSource source,
                                                       System.Func<TSource, TResult> action,
                                                       TResult alternativeValue) where TSource : class
        {
            return source is null ? alternativeValue : action(source);
        }

        public static bool ReturnSuccess<TSource>(this TSource source) where TSource : class
        {
            return !(source is null);
        }

        public static TSource Do<TSource>(this TSource source, System.Action<TSource> action) where TSource : class
        {
            if (source != null && action != null)
                action(source);

            return source;
        }

        /// <summary>
        /// Runs the action over the whole sequence at once and returns the same sequence, so a lazy
        /// source is enumerated again by whoever reads the result.
        /// </summary>
        public static IEnumerable<TSource> Do<TSource>(this IEnumerable<TSource> source, System.Action<TSource> action)
        {
            if (source != null && action != null)
            {
                foreach (var item in source)
                {
                    action(item);
                }
            }

            return source;
        }
    }
}
