namespace MelveVia.Migrate.Migration.Core
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// GetHashCode returns a constant, so hash-based collections call cmp for every
    /// candidate pair.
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
            return 0;
        }

        public Func<T, T, bool> cmp { get; set; }
    }
}
