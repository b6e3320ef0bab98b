/*
 * Provides the Scalix address-book exporter's texts as static string properties. Most properties
 * return their own identifier through nameof, so the value equals the member name. Four return
 * other literals: DateTextFormat, GbCulture, NullUpper and SeparatorSpace. Because nameof is
 * resolved at compile time, renaming one of the nameof properties also changes the text every
 * caller receives. Such a rename is a change in behaviour, not only in code.
 */
namespace MelveVia.Migrate.Migration.Scalix
{
    /// <summary>
    /// The Scalix address-book exporter's resources: log texts, exception texts and the element
    /// names of the contact and distribution-list XML. The resource file that held their texts is
    /// not in the repository, so each member gives its own name, except the culture and date
    /// format of the birthday text and the two separators, whose names say their value.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Yields the text "Anniversary". Each contact field member from here to WorkStreet that
        /// uses nameof works the same way, matching its identifier letter for letter, including
        /// case.
        /// </summary>
        internal static string Anniversary => nameof(Anniversary);
        internal static string Assistant => nameof(Assistant);
        internal static string Birthday => nameof(Birthday);
        internal static string ChildType => nameof(ChildType);
        internal static string Company => nameof(Company);
        internal static string Contact => nameof(Contact);
        /// <summary>
        /// A custom pattern: a four-digit year, then a zero-padded two-digit month and day, joined
        /// by literal hyphens. For example, month 3 and day 5 render as 03 and 05. The hyphens and
        /// the field order do not change with the culture that formats the date.
        /// </summary>
        internal static string DateTextFormat => "yyyy-MM-dd";
        internal static string DefaultCn => nameof(DefaultCn);
        internal static string Department => nameof(Department);
        internal static string Display => nameof(Display);
        internal static string DisplayName => nameof(DisplayName);
        internal static string DistributionList => nameof(DistributionList);
        internal static string DistributionListMember => nameof(DistributionListMember);
        internal static string DistributionListMemberItem => nameof(DistributionListMemberItem);
        internal static string Email1 => nameof(Email1);
        internal static string Email2 => nameof(Email2);
        internal static string Email3 => nameof(Email3);
        /// <summary>
        /// Log and exception keys like this one yield their own names and contain no {0}
        /// placeholders. Any arguments passed to string.Format with such a text therefore do not
        /// appear in its output.
        /// </summary>
        internal static string ExportContactXml_Start => nameof(ExportContactXml_Start);
        internal static string ExportContact_Get_XML_Failed => nameof(ExportContact_Get_XML_Failed);
        internal static string ExportContact_Get_XML_Failed_Retrying => nameof(ExportContact_Get_XML_Failed_Retrying);
        internal static string ExportContact_Invalid_XML => nameof(ExportContact_Invalid_XML);
        internal static string ExportContact_MessageId => nameof(ExportContact_MessageId);
        internal static string ExportDistributionLists_No_XCKey => nameof(ExportDistributionLists_No_XCKey);
        internal static string ExportDistributionLists_Start => nameof(ExportDistributionLists_Start);
        internal static string ExportDistributionLists_XCKey => nameof(ExportDistributionLists_XCKey);
        internal static string ExportEmailAddresses_Go => nameof(ExportEmailAddresses_Go);
        internal static string ExportEmailAddresses_isSMTP => nameof(ExportEmailAddresses_isSMTP);
        internal static string ExportGroupFromXml_Group_Name => nameof(ExportGroupFromXml_Group_Name);
        internal static string ExportGroupFromXml_Nested => nameof(ExportGroupFromXml_Nested);
        internal static string ExportGroupFromXml_No_Name => nameof(ExportGroupFromXml_No_Name);
        internal static string ExportGroupFromXml_Standard => nameof(ExportGroupFromXml_Standard);
        internal static string ExportGroup_Get_XML_Failed => nameof(ExportGroup_Get_XML_Failed);
        internal static string ExportGroup_Invalid_XML => nameof(ExportGroup_Invalid_XML);
        internal static string ExportGroup_MessageId => nameof(ExportGroup_MessageId);
        internal static string ExportMembers_ADContactSkip => nameof(ExportMembers_ADContactSkip);
        internal static string ExportMembers_No_Members => nameof(ExportMembers_No_Members);
        internal static string ExportMembers_No_XCKey => nameof(ExportMembers_No_XCKey);
        internal static string ExportMembers_Start => nameof(ExportMembers_Start);
        internal static string ExportMembers_XCKey => nameof(ExportMembers_XCKey);
        internal static string FaxNumber => nameof(FaxNumber);
        internal static string Forename => nameof(Forename);
        internal static string GAL => nameof(GAL);
        /// <summary>
        /// Given to CultureInfo, this names the English (United Kingdom) culture. A custom pattern
        /// such as DateTextFormat still fixes the field order under it.
        /// </summary>
        internal static string GbCulture => "en-GB";
        internal static string GetXcKey_Entry => nameof(GetXcKey_Entry);
        internal static string HomeCountry => nameof(HomeCountry);
        internal static string HomeLocality => nameof(HomeLocality);
        internal static string HomeNumber => nameof(HomeNumber);
        internal static string HomePostalCode => nameof(HomePostalCode);
        internal static string HomeRegion => nameof(HomeRegion);
        internal static string HomeStreet => nameof(HomeStreet);
        internal static string IMAddress => nameof(IMAddress);
        internal static string JobTitle => nameof(JobTitle);
        internal static string Location => nameof(Location);
        internal static string Manager => nameof(Manager);
        internal static string Member => nameof(Member);
        internal static string MemberDisplayName => nameof(MemberDisplayName);
        internal static string MemberItem => nameof(MemberItem);
        internal static string Middlename => nameof(Middlename);
        internal static string MobileNumber => nameof(MobileNumber);
        internal static string NewContact_Elements => nameof(NewContact_Elements);
        internal static string NewContact_Failed => nameof(NewContact_Failed);
        internal static string NewContact_New_Id => nameof(NewContact_New_Id);
        internal static string NewContact_SMTP_Address => nameof(NewContact_SMTP_Address);
        /// <summary>
        /// Yields its own name, "NewSeparator". The member that yields an actual space character is
        /// SeparatorSpace.
        /// </summary>
        internal static string NewSeparator => nameof(NewSeparator);
        /// <summary>
        /// Upper-case text "NULL". An ordinal comparison against it does not match lower-case
        /// "null".
        /// </summary>
        internal static string NullUpper => "NULL";
        internal static string OtherCountry => nameof(OtherCountry);
        internal static string OtherLocality => nameof(OtherLocality);
        internal static string OtherPostalCode => nameof(OtherPostalCode);
        internal static string OtherRegion => nameof(OtherRegion);
        internal static string OtherStreet => nameof(OtherStreet);
        internal static string PreferredEmail1 => nameof(PreferredEmail1);
        internal static string PreferredEmail2 => nameof(PreferredEmail2);
        internal static string PreferredEmail3 => nameof(PreferredEmail3);
        internal static string PreferredEmailAddress => nameof(PreferredEmailAddress);
        internal static string Prefix => nameof(Prefix);
        /// <summary>
        /// Each access evaluates the property again but returns the same interned compile-time
        /// literal, so no new string is built per call.
        /// </summary>
        internal static string ProcessExportDistributionList_Child => nameof(ProcessExportDistributionList_Child);
        internal static string ProcessExportDistributionList_Entry => nameof(ProcessExportDistributionList_Entry);
        internal static string ProcessExportMembers_Create => nameof(ProcessExportMembers_Create);
        internal static string ProcessExportMembers_Located => nameof(ProcessExportMembers_Located);
        internal static string ProcessExportMembers_NewFailed => nameof(ProcessExportMembers_NewFailed);
        internal static string ProcessExportMembers_Start => nameof(ProcessExportMembers_Start);
        internal static string Profession => nameof(Profession);
        /// <summary>
        /// The text keeps the underscores and mixed case exactly, for example
        /// "SXSDK_array_element".
        /// </summary>
        internal static string SXSDK_address => nameof(SXSDK_address);
        internal static string SXSDK_array_element => nameof(SXSDK_array_element);
        /// <summary>
        /// A single space character.
        /// </summary>
        internal static string SeparatorSpace => " ";
        internal static string Smtp => nameof(Smtp);
        internal static string Spouse => nameof(Spouse);
        internal static string Surname => nameof(Surname);
        /// <summary>
        /// Yields "True", which equals bool.TrueString. bool.Parse accepts it, and it matches
        /// true.ToString().
        /// </summary>
        internal static string True => nameof(True);
        internal static string WebPage => nameof(WebPage);
        internal static string WorkCountry => nameof(WorkCountry);
        internal static string WorkLocality => nameof(WorkLocality);
        internal static string WorkNumber => nameof(WorkNumber);
        internal static string WorkPostalCode => nameof(WorkPostalCode);
        internal static string WorkRegion => nameof(WorkRegion);
        internal static string WorkStreet => nameof(WorkStreet);
        /// <summary>
        /// XCKey and XcInfo differ in case. Since each text is the name itself, that case is kept,
        /// and a case-sensitive comparison tells "XCKey" from "XcKey".
        /// </summary>
        internal static string XCKey => nameof(XCKey);
        internal static string XcInfo => nameof(XcInfo);
        /// <summary>
        /// Yields the lower-case text "log". No @ prefix is needed because log is not a C# keyword.
        /// </summary>
        internal static string log => nameof(log);
    }
}
