using System.Collections.Generic;

namespace System;

public static class CollectionExtensionMethods
{
    /// <summary>
    /// Adds each item in order.
    /// </summary>
    public static void AddRange<T>(this IList<T> self, IEnumerable<T> items)
    {
        foreach (var item in items)
            self.Add(item);
    }
}
