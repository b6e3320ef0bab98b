/*
 * Keeps a shared map from each encoding name the runtime knows, lower-cased, to itself, so a
 * charset name can be checked for support.
 */
using System.Text;

namespace MelveVia.Migrate.Migration.Core;

public class EncodingHelper
{
    private static Dictionary<string, string> _charsets;
    
    public EncodingHelper()
    {
    }

    static EncodingHelper()
    {
        _charsets = new Dictionary<string, string>();
        foreach (var info in Encoding.GetEncodings())
        {
            // Keys use the default case-sensitive comparer, so lookups must use a lower-cased
            // name; a repeated name simply overwrites the earlier entry.
            _charsets[info.Name.ToLowerInvariant()] = info.Name.ToLowerInvariant();
        }
    }
    
    public static Dictionary<string, string> CharSets { get => _charsets; set => _charsets = value; }
}
