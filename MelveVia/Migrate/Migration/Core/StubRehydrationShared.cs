/*
 * Looks up a reference among extended MAPI properties: the first property matching a given name
 * and one of several GUIDs yields its value as a string, otherwise null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Common;
using Independentsoft.Email.Mbox;
using Independentsoft.Email.Mime;
using Independentsoft.Msg;
using Message = Independentsoft.Msg.Message;
using NLog;

namespace MelveVia.Migrate.Migration.Core
{
    public static partial class StubRehydrationShared
    {
        private static readonly Logger Logger = LogManager.GetLogger("COS.ImportUtil");

        private static string FindA2ARef(IEnumerable<ExtendedMapiProperty> emps, string id, string[] guids)
        {
            string a2aRef = null;

            // The name must match exactly and case-sensitively, while the GUID match ignores case;
            // with several matches, the first in enumeration order wins.
            ExtendedMapiProperty foundProp =
                emps.FirstOrDefault(emp => id.Equals(emp.PropertyName.Name) && guids.Contains(emp.PropertyName.Guid, StringComparer.OrdinalIgnoreCase));

            if (foundProp != null)
            {
                a2aRef = foundProp.Value.ToString();
            }

            return a2aRef;
        }
    }
}
