/*
 * Merges one dictionary into another without replacing existing entries, and reports each clashing
 * key and its value through an optional callback.
 */
using System;
using System.Collections.Generic;

namespace RaltaBex.Extensions
{
    public static class DictionaryExtension
    {
        public static void AddRange<T, S>(this Dictionary<T, S> source, Dictionary<T, S> collectionToAdd, Action<T, S> handleDuplicateKey = null)
        {
            // A null argument is treated as an empty dictionary, so nothing is added.
            if (collectionToAdd == null) { collectionToAdd = new Dictionary<T, S>(); }
            foreach (var item in collectionToAdd)
            {
                if (!source.ContainsKey(item.Key))
                {
                    source.Add(item.Key, item.Value);
                }
                else
                {
                    // For example, source {a:1} merged with {a:2, b:3} becomes {a:1, b:3}, and the
                    // handler receives (a, 2).
                    handleDuplicateKey?.Invoke(item.Key, item.Value);
                }
            }
        }
    }
}
