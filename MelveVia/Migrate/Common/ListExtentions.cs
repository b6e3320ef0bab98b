/*
 * Extension helpers for lists: a null-or-empty test, bulk adding into any IList<T>, and copying a
 * non-generic IList into a new typed List<T>.
 */
using System.Collections;
using System.Collections.Generic;

namespace MelveVia.Migrate.Common
{
    public static class ListExtentions
    {
        public static bool IsNullOrEmpty<T>(this List<T> list)
        {
            // A null list returns true instead of throwing, because an extension method receives
            // the null as its argument.
            return list == null || list.Count == 0;
        }

        public static void AddAll<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach (T obj in items)
                list.Add(obj);
        }

        public static List<T> ToList<T>(this IList list)
        {
            List<T> ts = new List<T>();
            // The foreach casts each element to T, so an element of another type throws
            // InvalidCastException partway through the copy.
            foreach (T t in list)
            {
                ts.Add(t);
            }
            return ts;
        }
    }
}
