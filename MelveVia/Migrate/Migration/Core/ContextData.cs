/*
 * Mutable pair of type and value strings.
 */
using System;

namespace MelveVia.Migrate.Migration.Core
{
    public class ContextData
    {
        /// <summary>
        /// Both properties start null until assigned.
        /// </summary>
        public ContextData()
        {
        }

        public string Type { get; set; }

        public string Value { get; set; }
    }
}
