/*
 * Offers a closed drop-down list of Olson ids, sorted, with UTC, GMT and Etc entries left out.
 */
using System.ComponentModel;
using System.Linq;

namespace MelveVia.Migrate.Common;

public class TimezoneStringConverterGoogleApps : TypeConverter
{
    public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
    {
        return true;
    }

    public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
    {
        return true;
    }

    public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
    {
        // ToList runs the deferred query once per call, so the values reflect OlsonMap at that
        // moment.
        return new StandardValuesCollection(TimeZoneUtil.GetSortedOlsonTimeZones().ToList());
    }
}
