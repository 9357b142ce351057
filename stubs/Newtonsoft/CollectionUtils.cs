// Stands in for Newtonsoft.Json's internal CollectionUtils: adding to a list only what it does not hold yet.
using System.Collections.Generic;
using System.Linq;

public static class CollectionUtils
{
    public static bool AddDistinct<T>(IList<T> list, T value) => AddDistinct(list, value, EqualityComparer<T>.Default);

    private static bool AddDistinct<T>(IList<T> list, T value, IEqualityComparer<T> comparer)
    {
        if (list.Contains(value, comparer))
            return false;
        list.Add(value);
        return true;
    }

    /// <summary>Adds each value not yet in the list; true when all were added.</summary>
    public static bool AddRangeDistinct<T>(IList<T> list, IEnumerable<T> values, IEqualityComparer<T> comparer)
    {
        bool allAdded = true;
        foreach (T value in values)
            allAdded &= AddDistinct(list, value, comparer);
        return allAdded;
    }
}
