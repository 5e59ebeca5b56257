using System.Collections.Generic;

namespace System;

/// <summary>
/// Provides extension methods for <see cref="T:System.Collections.Generic.Queue`1" />.
/// </summary>
public static class QueueExtensionMethods
{
    /// <summary>
    /// Removes and returns the object at the beginning of the <see cref="T:System.Collections.Generic.Queue`1" />
    /// , or returns a default value if the queue is empty.
    /// </summary>
    /// <typeparam name="T">Type of elements.</typeparam>
    /// <param name="self">The queue to be modified.</param>
    /// <param name="element">Returned element or default value.</param>
    /// <returns>
    /// True if the element was dequeued, false if the queue was empty.
    /// </returns>
    /// <remarks>See <see cref="M:System.Collections.Generic.Queue`1.Dequeue" />.</remarks>
    public static bool TryDequeue<T>(this Queue<T> self, out T element)
    {
        // Checking Count first avoids the InvalidOperationException that Dequeue throws on an
        // empty queue.
        if (self.Count > 0)
        {
            element = self.Dequeue();
            return true;
        }
        else
        {
            // On an empty queue the out value is default(T), for example null or 0, so callers
            // must test the return value.
            element = default(T);
            return false;
        }
    }
}
