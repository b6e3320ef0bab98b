/*
 * Gives TypeConverter consumers a closed list of encoding names. Both standard-value flags return
 * true, so only the listed names are offered.
 */
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace MelveVia.Migrate.Common;

public class SystemEncodingConverter : TypeConverter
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
        // Names are made distinct, then sorted on a lower-cased key, so the order ignores capital
        // letters.
        return
            new StandardValuesCollection(
                Encoding.GetEncodings()
                    .Select(i => i.Name)
                    .Distinct()
                    .OrderBy(i => i.ToLowerInvariant())
                    .ToList());
    }
}
