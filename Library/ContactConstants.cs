/// <summary>
/// Names of the Notes items that a contact or a group document holds, as ContactMapper reads them.
/// </summary>
internal static class ContactConstants
{
    // Read into the contact's prefix.
    public const string ITEM_FIRSTNAME = "Title";
    /// <summary>
    /// The given name. ITEM_FIRSTNAME names the "Title" item, so keep these two constants distinct
    /// when mapping.
    /// </summary>
    public const string ITEM_FORENAME = "FirstName";
    public const string ITEM_MIDDLEINITIAL = "MiddleInitial";
    public const string ITEM_LASTNAME = "LastName";
    public const string ITEM_JOBTITLE = "JobTitle";
    /// <summary>
    /// Name of a group document, where a contact has ITEM_LASTNAME and ITEM_FORENAME.
    /// </summary>
    public const string ITEM_LISTNAME = "ListName";
    /// <summary>
    /// The group's member list. It is read from the "Members" item, not from an item named after
    /// addresses.
    /// </summary>
    public const string ITEM_ADDRESSES = "Members";
    public const string ITEM_INTERNETADDRESS = "InternetAddress";
    public const string ITEM_MAILADDRESS = "MailAddress";
    public const string ITEM_EMAILADDRESS2 = "Email2";
    public const string ITEM_EMAILADDRESS3 = "Email3";
    public const string ITEM_ASSISTANT = "Assistant";
    public const string ITEM_ASSISTANTADDRESS = "AssistantAddress";
    public const string ITEM_MANAGER = "Manager";
    public const string ITEM_LOOKUPNAME = "FullName";
    public const string ITEM_OFFICEADDRESS = "OfficeStreetAddress";
    public const string ITEM_OFFICECITY = "OfficeCity";
    public const string ITEM_OFFICESTATE = "OfficeState";
    public const string ITEM_OFFICEZIP = "OfficeZIP";
    public const string ITEM_OFFICECOUNTRY = "OfficeCountry";
    /// <summary>
    /// Home address items have no prefix, while the office and other addresses carry "Office" and
    /// "Other".
    /// </summary>
    public const string ITEM_HOMEADDRESS = "StreetAddress";
    public const string ITEM_HOMECITY = "City";
    public const string ITEM_HOMESTATE = "State";
    public const string ITEM_HOMEZIP = "Zip";
    public const string ITEM_HOMECOUNTRY = "Country";
    public const string ITEM_OTHERADDRESS = "OtherStreetAddress";
    public const string ITEM_OTHERCITY = "OtherCity";
    public const string ITEM_OTHERSTATE = "OtherState";
    public const string ITEM_OTHERZIP = "OtherZip";
    public const string ITEM_OTHERCOUNTRY = "OtherCountry";
    public const string ITEM_COMMENT = "Comment";
    public const string ITEM_ORIGINATINGDATE = "Birthday";
    public const string ITEM_ANNIVERSARY = "Anniversary";
    public const string ITEM_SPOUSE = "Spouse";
    public const string ITEM_COMPANYDEPARTMENT = "Department";
    public const string ITEM_LOCATION = "Location";
    public const string ITEM_COMPANYNAME = "CompanyName";
    public const string ITEM_WEBSITE = "WebSite";
    public const string ITEM_PERSONALWWW = "HomeWebSite";
    public const string ITEM_OFFICEPHONENUMBER = "OfficePhoneNumber";
    /// <summary>
    /// Home phone is the unprefixed "PhoneNumber", set against "OfficePhoneNumber" above.
    /// </summary>
    public const string ITEM_HOMEPHONENUMBER = "PhoneNumber";
    public const string ITEM_CELLPHONENUMBER = "CellPhoneNumber";
    public const string ITEM_FAXNUMBER = "OfficeFAXPhoneNumber";
    public const string ITEM_HOMEFAX = "HomeFAXPhoneNumber";
    public const string ITEM_PAGER = "PagerNumber";
    public const string ITEM_OTHERPHONE = "OtherPhoneNumber";
    /// <summary>
    /// IM_ADDRESS_FORMAT puts the protocol first. Address "a@b" with protocol "x" gives "x:a@b".
    /// </summary>
    public const string ITEM_IMADDRESS = "SametimeLogin";

    // {0} the IM address, {1} the protocol.
    public const string IM_ADDRESS_FORMAT = "{1}:{0}";
}
