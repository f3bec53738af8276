/*
 * Extension helpers for sequences. The FirstOrDefault overloads return the first item of type
 * TResult from an untyped sequence, optionally filtered and optionally handed to a callback.
 * ForEach runs an action over a snapshot of the source taken under a lock on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRex.Common
{
    public static class LingExtension
    {
        public static TResult FirstOrDefault<TResult>(this IEnumerable<object> source)
        {
            return (TResult)source.FirstOrDefault(x => x is TResult);
        }

        public static TResult FirstOrDefault<TResult>(this IEnumerable<object> source, Func<TResult,bool> filter)
        {
            // A null filter falls back to the type-only search, which is how the action-only
            // overload passes no filter.
            return filter != null ? (TResult)source.FirstOrDefault(x => x is TResult r && filter(r)) : source.FirstOrDefault<TResult>();
        }

        public static TResult FirstOrDefault<TResult>(this IEnumerable<object> source, Action<TResult> action)
        {
            return source.FirstOrDefault<TResult>(null, action);
        }

         public static TResult FirstOrDefault<TResult>(this IEnumerable<object> source, Func<TResult, bool> filter, Action<TResult> action)
        {
            var firstDefault = source.FirstOrDefault<TResult>(filter);

            // The action runs only when an item was found; with no match it is skipped and the
            // default is returned.
            if (firstDefault != null)
            {
                action(firstDefault);
            }

            return firstDefault;
        }

        /// <summary>
        /// A copy of the items taken while holding the source's lock, so it can be enumerated while
        /// other threads change the source.
        /// </summary>
        public static List<T> SafeClone<T>(this IEnumerable<T> source)
        {
            // Locks on the source object itself, so this only excludes writers that lock the same
            // instance.
            lock (source)
            {
                return source.ToList();
            }
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            // Iterating the copy lets the action add or remove items in the source without
            // breaking the loop.
            foreach (var item in source.SafeClone())
            {
                action(item);
            }
        }

        public static bool Matches<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return source.Any(predicate);
        }

    }
}
