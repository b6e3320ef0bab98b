/*
 * Offers a closed drop-down list of Windows display texts taken from TimeZoneUtil's Olson table.
 */
using System.ComponentModel;
using System.Linq;

namespace MelveVia.Migrate.Common;

public class TimezoneStringConverterExchangeWs : TypeConverter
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
        // Several Olson ids share one Windows zone, so Distinct collapses the repeats. The list
        // follows dictionary order and is not sorted.
        return new StandardValuesCollection(TimeZoneUtil.OlsonMap.Values.Select(i => i.WindowsDisplayName).Distinct()
            .ToList());
    }
}
