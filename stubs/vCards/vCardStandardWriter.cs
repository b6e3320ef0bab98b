// Stand-in for the vCards package (not served): writes a vCard as vCard 3.0 text (RFC 2426): escaped values,
// lines folded at 75 octets. Properties without a value are left out.
using System.Text;

namespace vCards;

public class vCardStandardWriter
{
    /// <summary>vCard 3.0 text names no charset; the caller encodes the text it gets with the charset it names.</summary>
    public void Write(vCard card, TextWriter output, string charsetName)
    {
        WriteLine(output, "BEGIN:VCARD");
        WriteLine(output, "VERSION:3.0");
        WriteLine(output, "N:" + string.Join(";", new[] { card.FamilyName, card.GivenName, card.AdditionalNames, card.NamePrefix, card.NameSuffix }.Select(Escape)));
        WriteLine(output, "FN:" + Escape(card.DisplayName));
        WriteProperty(output, "NICKNAME", string.Join(",", card.Nicknames.Where(n => !string.IsNullOrEmpty(n)).Select(Escape)));
        if (card.BirthDate.HasValue)
        {
            WriteProperty(output, "BDAY", card.BirthDate.Value.ToString("yyyy-MM-dd"));
        }

        var organization = new[] { card.Organization, card.Department, card.Office };
        if (organization.Any(o => !string.IsNullOrEmpty(o)))
        {
            WriteProperty(output, "ORG", string.Join(";", organization.Select(Escape)).TrimEnd(';'));
        }

        WriteProperty(output, "TITLE", Escape(card.Title));
        WriteProperty(output, "ROLE", Escape(card.Role));

        foreach (var address in card.DeliveryAddresses)
        {
            var parts = new[] { address.Street, address.City, address.Region, address.PostalCode, address.Country };
            if (parts.All(string.IsNullOrEmpty))
            {
                continue;
            }

            var types = new List<string>();
            if (address.IsHome || address.AddressType.HasFlag(vCardDeliveryAddressTypes.Home)) types.Add("HOME");
            if (address.IsWork || address.AddressType.HasFlag(vCardDeliveryAddressTypes.Work)) types.Add("WORK");
            WriteProperty(output, "ADR" + TypeParameter(types), ";;" + string.Join(";", parts.Select(Escape)));
        }

        foreach (var email in card.EmailAddresses.Where(e => !string.IsNullOrEmpty(e.Address)))
        {
            var types = new List<string> { "INTERNET" };
            if (email.IsPreferred) types.Add("PREF");
            WriteProperty(output, "EMAIL" + TypeParameter(types), Escape(email.Address));
        }

        foreach (var phone in card.Phones.Where(p => !string.IsNullOrEmpty(p.FullNumber)))
        {
            var types = new List<string>();
            if (phone.IsHome || phone.PhoneType.HasFlag(vCardPhoneTypes.Home)) types.Add("HOME");
            if (phone.IsWork || phone.PhoneType.HasFlag(vCardPhoneTypes.Work)) types.Add("WORK");
            if (phone.IsCellular || phone.PhoneType.HasFlag(vCardPhoneTypes.Cellular)) types.Add("CELL");
            if (phone.IsCar || phone.PhoneType.HasFlag(vCardPhoneTypes.Car)) types.Add("CAR");
            if (phone.IsFax || phone.PhoneType.HasFlag(vCardPhoneTypes.Fax)) types.Add("FAX");
            if (phone.IsVoice || phone.PhoneType.HasFlag(vCardPhoneTypes.Voice)) types.Add("VOICE");
            if (phone.IsPager || phone.PhoneType.HasFlag(vCardPhoneTypes.Pager)) types.Add("PAGER");
            if (phone.IsPreferred) types.Add("PREF");
            WriteProperty(output, "TEL" + TypeParameter(types), Escape(phone.FullNumber));
        }

        foreach (var website in card.Websites.Where(w => !string.IsNullOrEmpty(w.Url)))
        {
            var types = new List<string>();
            if (website.IsPersonalSite || website.WebsiteType == vCardWebsiteTypes.Personal) types.Add("HOME");
            if (website.IsWorkSite || website.WebsiteType == vCardWebsiteTypes.Work) types.Add("WORK");
            WriteProperty(output, "URL" + TypeParameter(types), website.Url);
        }

        foreach (var note in card.Notes.Where(n => !string.IsNullOrEmpty(n.Text)))
        {
            WriteProperty(output, "NOTE", Escape(note.Text));
        }

        WriteLine(output, "END:VCARD");
    }

    private static string TypeParameter(List<string> types)
    {
        return types.Count == 0 ? string.Empty : ";TYPE=" + string.Join(",", types);
    }

    private static void WriteProperty(TextWriter output, string nameAndParameters, string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            WriteLine(output, nameAndParameters + ":" + value);
        }
    }

    private static string Escape(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        return value.Replace("\\", "\\\\").Replace(",", "\\,").Replace(";", "\\;").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
    }

    /// <summary>Folds a content line so that no physical line is longer than 75 octets of UTF-8.</summary>
    private static void WriteLine(TextWriter output, string line)
    {
        var octets = 0;
        for (var i = 0; i < line.Length; i++)
        {
            var width = char.IsHighSurrogate(line[i]) && i + 1 < line.Length ? 2 : 1;
            var size = Encoding.UTF8.GetByteCount(line.AsSpan(i, width));
            if (octets + size > 75)
            {
                output.Write("\r\n ");
                octets = 1;
            }

            output.Write(line.AsSpan(i, width));
            octets += size;
            i += width - 1;
        }

        output.Write("\r\n");
    }
}
