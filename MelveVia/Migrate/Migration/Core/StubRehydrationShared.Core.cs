/*
 * Looks up a named MAPI property value by property name and property-set GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Common;
using NLog;

namespace MelveVia.Migrate.Migration.Core
{
    public static class StubRehydrationShared
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Takes the first property whose name equals tagName exactly and whose GUID is in guids,
        /// ignoring case, and returns its value as a string, or null when none matches.
        /// </summary>
        private static string GetStringForPropName(IEnumerable<ExtendedMapiProperty> props, string tagName,
            string[] guids)
        {
            string retValue = null;
            var propNameIdPropSet = props.FirstOrDefault(p => tagName.Equals(p.PropertyName.Name) &&
                                                              guids.Contains(p.PropertyName.Guid,
                                                                  StringComparer.OrdinalIgnoreCase));
            if (propNameIdPropSet != null)
            {
                retValue = propNameIdPropSet.Value.ToString();
            }

            return retValue;
        }
    }
}
