using System.Collections.Generic;

public static class ListExtenstions {
    // ## AddMultiple
    // Adds multiple elements in a list that you pass into it.
    // Usage: List.AddMultiple(element1, element2, element3, element4)
    /// <summary>Adds multiple elements to a list</summary>
    /// <param name="list">List</param>
    /// <param name="elements">Elements</param>
    public static void AddMultiple<T>(this List<T> list, params T[] elements) {
        // AddRange copies the params array in order, so duplicates are kept and an empty call adds
        // nothing.
        list.AddRange(elements);
    }
}
