/*
 * Lazy projection that clones each item. Because LINQ defers the work, every new enumeration makes
 * new clones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenvoVel.Helpers {
    internal static class IEnumerableExtensions {
        public static IEnumerable<T> Clone<T>(this IEnumerable<T> collection) where T : ICloneable {
            return collection.Select(item => (T)item.Clone());
        }
    }
}
