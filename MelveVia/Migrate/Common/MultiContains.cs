using System.Collections.Generic;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Combines several lookups into one. An item counts as contained if any source contains it.
    /// </summary>
    public class MultiContains<T> : IContains<T>
    {
        private readonly IEnumerable<IContains<T>> sourceCollection;

        public MultiContains(IEnumerable<IContains<T>> sources)
        {
            sourceCollection = sources;
        }

        /// <summary>
        /// Returns true if any contained source contains the item.
        /// 
        /// i.e. returns false if all sources return false.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(T item)
        {
            // Sources are checked in order and the loop stops at the first hit. With no sources
            // the result is false.
            foreach (IContains<T> contains in sourceCollection)
            {
                if (contains.Contains(item))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
