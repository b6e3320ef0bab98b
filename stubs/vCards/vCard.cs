// Stand-in for the vCards package (not served; the served FolkerKinzel.VCards has another shape): the contact card
// that 032's CloudStorageContactImporter fills, written as vCard 3.0 text by vCardStandardWriter.
namespace vCards;

public class vCard
{
    public string DisplayName { get; set; }

    public string FamilyName { get; set; }

    public string GivenName { get; set; }

    public string AdditionalNames { get; set; }

    public string NamePrefix { get; set; }

    public string NameSuffix { get; set; }

    public string Organization { get; set; }

    public string Department { get; set; }

    public string Office { get; set; }

    public string Title { get; set; }

    public string Role { get; set; }

    public DateTime? BirthDate { get; set; }

    public List<string> Nicknames { get; } = new();

    public List<vCardDeliveryAddress> DeliveryAddresses { get; } = new();

    public List<vCardEmailAddress> EmailAddresses { get; } = new();

    public List<vCardPhone> Phones { get; } = new();

    public List<vCardWebsite> Websites { get; } = new();

    public List<vCardNote> Notes { get; } = new();
}

/// <summary>A named value that a property can carry.</summary>
public class vCardSubproperty
{
    public vCardSubproperty(string name, string value)
    {
        Name = name;
        Value = value;
    }

    public string Name { get; }

    public string Value { get; }
}

[Flags]
public enum vCardDeliveryAddressTypes
{
    Default = 0,
    Home = 1,
    Work = 2
}

public class vCardDeliveryAddress
{
    public vCardDeliveryAddressTypes AddressType { get; set; }

    public bool IsHome { get; set; }

    public bool IsWork { get; set; }

    public string Street { get; set; }

    public string City { get; set; }

    public string Region { get; set; }

    public string PostalCode { get; set; }

    public string Country { get; set; }
}

public enum vCardEmailAddressType
{
    Internet
}

public class vCardEmailAddress
{
    public vCardEmailAddress()
    {
    }

    public vCardEmailAddress(string address)
    {
        Address = address;
    }

    public string Address { get; set; }

    public vCardEmailAddressType EmailType { get; set; }

    public bool IsPreferred { get; set; }
}

[Flags]
public enum vCardPhoneTypes
{
    Default = 0,
    Home = 1,
    Work = 2,
    Cellular = 4,
    Car = 8,
    Fax = 16,
    Voice = 32,
    Pager = 64,
    WorkFax = Work | Fax
}

/// <summary>The Is… flags and PhoneType add up: a number is written with every type either names.</summary>
public class vCardPhone
{
    public string FullNumber { get; set; }

    public vCardPhoneTypes PhoneType { get; set; }

    public bool IsPreferred { get; set; }

    public bool IsHome { get; set; }

    public bool IsWork { get; set; }

    public bool IsCellular { get; set; }

    public bool IsCar { get; set; }

    public bool IsFax { get; set; }

    public bool IsVoice { get; set; }

    public bool IsPager { get; set; }
}

public enum vCardWebsiteTypes
{
    Default,
    Personal,
    Work
}

public class vCardWebsite
{
    public string Url { get; set; }

    public vCardWebsiteTypes WebsiteType { get; set; }

    public bool IsPersonalSite { get; set; }

    public bool IsWorkSite { get; set; }
}

public class vCardNote
{
    public vCardNote(string text)
    {
        Text = text;
    }

    public string Text { get; }
}
