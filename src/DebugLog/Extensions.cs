/*
 * Adds a ForEach extension that runs an action on each element of any IEnumerable, in order.
 */
using System;
using System.Collections.Generic;

namespace NorvoNia.DebugLog
{
    static class Extensions
    {
        public static void ForEach<T>(this IEnumerable<T> ie, Action<T> action)
        {
            foreach (var i in ie)
            {
                action(i);
            }
        }
    }
}
