using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

/// <summary>
/// Provides extension methods for sorting ObservableCollection instances by property values
/// </summary>
public static class CollectionExtensions
{
    /// <summary>
    /// Sorts an ObservableCollection by the specified property name using reflection
    /// </summary>
    /// <typeparam name="T">The type of items in the collection</typeparam>
    /// <param name="collection">The collection to sort</param>
    /// <param name="propertyName">The name of the property to sort by</param>
    /// <exception cref="ArgumentNullException">Thrown when collection is null or propertyName is null/empty</exception>
    /// <exception cref="ArgumentException">Thrown when the specified property doesn't exist on type T</exception>
    public static void SortByProperty<T>(this ObservableCollection<T> collection, string propertyName)
    {
        if (collection == null)
            throw new ArgumentNullException(nameof(collection));

        if (string.IsNullOrEmpty(propertyName))
            throw new ArgumentNullException(nameof(propertyName));

        var propertyInfo = typeof(T).GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);

        if (propertyInfo == null)
            throw new ArgumentException($"Property '{propertyName}' not found on type '{typeof(T).Name}'.");

        // OrderBy is a stable sort over the boxed property values, so items with equal keys keep
        // their current relative order; null values sort first.
        var sortedItems = collection.OrderBy(item => propertyInfo.GetValue(item, null)).ToList();

        // Items are moved one at a time rather than cleared and re-added, so observers see Move
        // notifications and the items stay in the collection throughout.
        for (int i = 0; i < sortedItems.Count; i++)
        {
            // IndexOf returns the first match, so with duplicate references it may move an earlier
            // copy; positions below i are already final.
            int currentIndex = collection.IndexOf(sortedItems[i]);
            if (currentIndex != i)
            {
                collection.Move(currentIndex, i);
            }
        }
    }
}
