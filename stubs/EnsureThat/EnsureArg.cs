// Stand-in for the EnsureThat guard package (not served by the registry): only the guards this
// repository calls, written from those calls. Each guard returns the value it checked.
using System;
using System.Collections.Generic;

namespace EnsureThat
{
    public class EnsureArg
    {
        protected EnsureArg()
        {
        }

        public static T IsNotNull<T>(T value, string paramName = null)
        {
            if (value is null)
            {
                throw new ArgumentNullException(paramName ?? nameof(value));
            }
            return value;
        }

        public static string IsNotNullOrEmpty(string value, string paramName = null)
        {
            IsNotNull(value, paramName);
            return IsNotEmpty(value, paramName);
        }

        /// <summary>
        /// Rejects the empty string only; null passes, as the callers' comments expect.
        /// </summary>
        public static string IsNotEmpty(string value, string paramName = null)
        {
            if (value is { Length: 0 })
            {
                throw new ArgumentException("Value can not be empty.", paramName ?? nameof(value));
            }
            return value;
        }

        public static T IsNotDefault<T>(T value, string paramName = null) where T : struct
        {
            if (EqualityComparer<T>.Default.Equals(value, default))
            {
                throw new ArgumentException("Value can not be the default of its type.", paramName ?? nameof(value));
            }
            return value;
        }
    }
}

namespace Ensure.That
{
    /// <summary>
    /// Some callers import the guards under this namespace.
    /// </summary>
    public class EnsureArg : EnsureThat.EnsureArg
    {
        private EnsureArg()
        {
        }
    }
}
