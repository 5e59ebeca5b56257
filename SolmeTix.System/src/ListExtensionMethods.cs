using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace System;

/// <summary>
/// Extension helpers for IList and ObservableCollection. The Move helpers find the item with
/// IndexOf, so with duplicates only the first occurrence moves, and a missing item leaves the list
/// unchanged.
/// </summary>
public static class ListExtensionMethods
{
    public static void Shuffle<T>(this IList<T> self)
    {
        // A null or empty list is left as it is and no exception is thrown.
        if (self == null || self.Count == 0)
            return;
        for (int i = 0; i < self.Count; i++)
        {
            // Picks a random item and reinserts it at a random slot. Because Remove drops the
            // first equal item, duplicates may move a different copy than the one at index1.
            int index1 = RandomHelper.Next(0, self.Count);
            var item = self[index1];
            // The item is removed before Insert, so the list is one shorter at that moment and
            // index Count - 1 appends it. With Count 5, index2 falls in 0..4, the last slot included.
            int index2 = RandomHelper.Next(0, self.Count);
            self.Remove(item);
            self.Insert(index2, item);
        }
    }

    public static void Replace<T>(this IList<T> list, Func<T, bool> predicate, T element)
        where T : class
    {
        // Only the first match is replaced. The class constraint lets null stand for "no match",
        // so a null element in the list is never replaced.
        var matched = list.FirstOrDefault(predicate);
        if (matched != null)
        {
            // The index must be read before Remove, so the new element takes the same slot.
            int index = list.IndexOf(matched);
            list.Remove(matched);
            list.Insert(index, element);
        }
    }

    public static void MoveBy<T>(this ObservableCollection<T> self, T value, int position)
        where T : class
    {
        if (position == 0)
            return;

        int currentIndex = self.IndexOf(value);
        if (currentIndex < 0)
            return;

        if (position > 0)
        {
            int newIndex = currentIndex + position;
            // An overshoot clamps to the last slot. For example, index 3 moved by 10 in a list of
            // 5 ends at index 4.
            if (newIndex >= self.Count)
            {
                self.Move(currentIndex, self.Count - 1);
                return;
            }

            self.Move(currentIndex, newIndex);
            return;
        }

        // A negative shift clamps to 0. For example, index 2 moved by -5 goes to 0.
        int targetIndex = Math.Max(0, currentIndex + position);
        self.Move(currentIndex, targetIndex);
    }

    public static void MoveToStart<T>(this ObservableCollection<T> self, T value)
        where T : class
    {
        int currentIndex = self.IndexOf(value);
        if (currentIndex < 0 || currentIndex == 0)
            return;

        self.Move(currentIndex, 0);
    }

    public static void MoveToEnd<T>(this ObservableCollection<T> self, T value)
        where T : class
    {
        int currentIndex = self.IndexOf(value);
        if (currentIndex < 0 || currentIndex == self.Count - 1)
            return;

        self.Move(currentIndex, self.Count - 1);
    }

    public static void MoveBy<T>(this IList<T> self, T value, int position)
        where T : class
    {
        if (position == 0)
            return;

        int currentIndex = self.IndexOf(value);
        if (currentIndex < 0)
            return;

        // After Remove, Count is one less, so every index below refers to the shortened list.
        if (!self.Remove(value))
            return;

        if (position > 0)
        {
            int newIndex = currentIndex + position;
            // Reaching Count of the shortened list means the item goes last. For example, index 1
            // moved by 3 in a list of 4: after the removal Count is 3, newIndex is 4, and the item
            // is appended.
            if (newIndex >= self.Count)
            {
                self.Add(value);
                return;
            }

            // Insert at currentIndex + position in the shortened list gives the same final index
            // that ObservableCollection.Move would give.
            self.Insert(newIndex, value);
            return;
        }

        // When moving backward beyond start, clamp to 0.
        int targetIndex = Math.Max(0, currentIndex + position);
        self.Insert(targetIndex, value);
    }

    public static void MoveToStart<T>(this IList<T> self, T value)
        where T : class
    {
        int currentIndex = self.IndexOf(value);
        if (currentIndex < 0 || currentIndex == 0)
            return;

        if (self.Remove(value))
            self.Insert(0, value);
    }

    public static void MoveToEnd<T>(this IList<T> self, T value)
        where T : class
    {
        int currentIndex = self.IndexOf(value);
        if (currentIndex < 0 || currentIndex == self.Count - 1)
            return;

        if (self.Remove(value))
            self.Add(value);
    }

    /// <summary>
    /// Returns the same list so calls can be chained.
    /// </summary>
    public static IList<T> Add<T>(this IList<T> list, params T[] objects)
    {
        list.AddRange(objects);
        return list;
    }

    /// <summary>
    /// Returns the same list so calls can be chained.
    /// </summary>
    public static IList<Tuple<T, B>> AddTuple<T,B>(this IList<Tuple<T, B>> list, T item1, B item2)
    {
        list.Add(Tuple.Create(item1, item2));
        return list;
    }

    public static IList<Tuple<T, B, M>> AddTuple<T, B, M>(this IList<Tuple<T, B, M>> list, T item1, B item2, M item3)
    {
        list.Add(Tuple.Create(item1, item2, item3));
        return list;
    }

    /// <summary>
    /// Swap elements in a list by index.
    /// </summary>
    /// <param name="list">This list.</param>
    /// <param name="index1">Index 1.</param>
    /// <param name="index2">Index 2.</param>
    public static void Swap<T>(this IList<T> list, int index1, int index2)
    {
        // Equal indexes return early and skip the read and write. Indexes out of range throw from
        // the list indexer.
        if (index1 == index2)
            return;
        var tempValue = list[index1];
        list[index1] = list[index2];
        list[index2] = tempValue;
    }

    /// <summary>
    /// If the list does not currently contain this item, add it.
    /// This method uses <see cref="M:System.Collections.Generic.ICollection`1.Contains(`0)" /> to determine whether the list already contains this item and assumes that this list can contain null values.
    /// </summary>
    /// <typeparam name="T">Type of the items in the collection.</typeparam>
    /// <param name="self">The collection to add to.</param>
    /// <param name="item">The item to add.</param>
    public static void AddIfNotContains<T>(this IList<T> self, T item)
    {
        // Uses the list's own equality, so on a list without fast lookup this check is linear.
        if (self.Contains(item))
            return;
        self.Add(item);
    }
}
