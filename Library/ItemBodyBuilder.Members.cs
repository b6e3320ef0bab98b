using System;
using System.Text;
using MelveVia.Migrate.Common;
using Independentsoft.Exchange;

/// <summary>The one-off member value written beside each member's entry id.</summary>
internal sealed partial class ItemBodyBuilder
{
    /// <summary>
    /// A Unicode one-off entry id (MS-OXCDATA 2.2.5.1) for the member, base64 encoded: the one-off
    /// provider header, then display name, address type "SMTP" and address, each null-terminated
    /// UTF-16. A contact uses its first e-mail address; other items their name.
    /// </summary>
    private static string GetMemberValue(Item item)
    {
        var name = item.DisplayName ?? item.Subject ?? string.Empty;
        var address = item is Contact contact && !string.IsNullOrEmpty(contact.Email1Address) ? contact.Email1Address : name;
        if (item is Contact named && !string.IsNullOrEmpty(named.Email1DisplayName))
        {
            name = named.Email1DisplayName;
        }

        var hex = new StringBuilder("00000000812B1FA4BEA310199D6E00DD010F540200000190");
        foreach (var part in new[] { name, "SMTP", address })
        {
            hex.Append(StringUtil.ToHexString(Encoding.Unicode.GetBytes(part + "\0")));
        }

        return Convert.ToBase64String(StringUtil.HexStringToByteArray(hex.ToString()));
    }
}
