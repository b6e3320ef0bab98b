/*
 * Shared helper that looks up an extended MAPI property value by property name and by a set of
 * accepted property set GUIDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    public static class StubRehydrationShared
    {
        private static readonly NLog.Logger Logger = LogManager.GetLogger(nameof(StubRehydrationShared));
        private static string FindPropertyValue(IEnumerable<ExtendedMapiProperty> list, string propName, string[] guids)
        {
            string propVal = null;
            // The name must match exactly and case-sensitively, while the GUID match ignores case;
            // only the first match counts, and no match yields null.
            var prop = list.FirstOrDefault(l => propName.Equals(l.PropertyName.Name) && guids.Contains(l.PropertyName.Guid, StringComparer.OrdinalIgnoreCase));
            if (prop != null)
            {
                propVal = prop.Value.ToString();
            }

            return propVal;
        }
    }
}
