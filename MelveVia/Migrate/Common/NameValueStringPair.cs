using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Simple object for holding a pair of strings as a name / value relationship. It has a custom comparator and can be used
    /// by reflection as a collection in an array or other forms of list.
    /// </summary>
    [Serializable]
    public class NameValueStringPair : IComparable, IComparable<NameValueStringPair>, IEquatable<NameValueStringPair>
    {
        public NameValueStringPair()
        {
        }

        /// <summary>
        /// The name of the property.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The value of the property.
        /// </summary>
        public string Value { get; set; }

        public int CompareTo(object obj)
        {
            return CompareTo((NameValueStringPair)obj);
        }

        /// <summary>
        /// Orders by Name alone, with null names sorting first. Value is ignored.
        /// </summary>
        public int CompareTo(NameValueStringPair that)
        {
            if (Name == null && that.Name == null)
            {
                return 0;
            }

            if (Name == null && that.Name != null)
            {
                return -1;
            }

            if (Name != null && that.Name == null)
            {
                return 1;
            }

            return Name.CompareTo(that.Name);
        }

        public bool Equals(NameValueStringPair that)
        {
            // Compares Name only. Two pairs with null names are never equal, even to each other.
            return (Name != null && that.Name != null) && Name.Equals(that.Name);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Equality comparer that covers both Name and Value, with an option to ignore case.
    /// </summary>
    public class NameValueStringPairComparer : IEqualityComparer<NameValueStringPair>
    {
        private bool IgnoreCase;

        public NameValueStringPairComparer(bool ignoreCase = false)
        {
            IgnoreCase = ignoreCase;
        }

        public bool Equals(NameValueStringPair? x, NameValueStringPair? y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;

            if (IgnoreCase)
            {
                return string.Compare(x.Name, y.Name, StringComparison.InvariantCultureIgnoreCase) == 0 &&
                       string.Compare(x.Value, y.Value, StringComparison.InvariantCultureIgnoreCase) == 0;
            }
            return x.Name == y.Name && x.Value == y.Value;
        }

        public int GetHashCode(NameValueStringPair obj)
        {
            if (obj == null) return 0;
            // Lower-casing before hashing keeps the hash consistent with case-insensitive
            // equality.
            int hashName = obj.Name == null ? 0 : (IgnoreCase ? obj.Name.ToLowerInvariant().GetHashCode() : obj.Name.GetHashCode());
            int hashValue = obj.Value == null ? 0 : (IgnoreCase ? obj.Value.ToLowerInvariant().GetHashCode() : obj.Value.GetHashCode());
            // XOR means swapping Name and Value gives the same hash. That only costs collisions,
            // not wrong results.
            return hashName ^ hashValue;
        }
    }
}
