namespace MelveVia.Migrate.Migration.Core
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// GetHashCode ignores cmp. Hash-based collections then only call cmp for objects whose own
    /// hash codes are equal.
    /// </summary>
    public class MyEqualityComparer<T> : IEqualityComparer<T>
    {
        public MyEqualityComparer(Func<T, T, bool> cmp)
        {
            this.cmp = cmp;
        }

        public bool Equals(T x, T y)
        {
            return this.cmp(x, y);
        }

        public int GetHashCode(T obj)
        {
            return obj.GetHashCode();
        }

        public Func<T, T, bool> cmp { get; set; }
    }
}
