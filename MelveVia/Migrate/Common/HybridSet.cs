using System.Collections;
using System.Collections.Specialized;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// A set with Add, Contains, Clear and foreach
    /// hybrid contains more performant for small result sets then a dictionary.
    /// See:-
    /// ms-help://MS.MSDNQTR.2004FEB.1033/cpref/html/frlrfSystemCollectionsSpecializedHybridDictionaryClassTopic.htm
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class HybridSet<T>
    {
        //hybrid contains more performant for small result sets then a dictionary. see:-
        //ms-help://MS.MSDNQTR.2004FEB.1033/cpref/html/frlrfSystemCollectionsSpecializedHybridDictionaryClassTopic.htm
        private HybridDictionary hybridDictionary;
        private static readonly object DUMMY_VALUE = new();

        /// <summary>
        /// When caseInsensitive is true, string keys compare without regard to case.
        /// </summary>
        public HybridSet(bool caseInsensitive = false)
        {
            hybridDictionary = new HybridDictionary(caseInsensitive);
        }

        public ICollection Keys => hybridDictionary.Keys;

        /// <summary>
        /// Returns false if the item is already present, and true if it was added.
        /// </summary>
        public bool Add(T obj)
        {
            if (hybridDictionary.Contains(obj))
                return false;

            hybridDictionary.Add(obj, DUMMY_VALUE);
            return true;
        }

        public bool Contains(T obj)
        {
            return hybridDictionary.Contains(obj);
        }

        public void Clear()
        {
            hybridDictionary.Clear();
        }

        public void Remove(T obj)
        {
            if (hybridDictionary.Contains(obj))
                hybridDictionary.Remove(obj);
        }

        /// <summary>
        /// Enumerates DictionaryEntry items and not T, so use Keys to get the members.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return hybridDictionary.GetEnumerator();
        }
    }
}
