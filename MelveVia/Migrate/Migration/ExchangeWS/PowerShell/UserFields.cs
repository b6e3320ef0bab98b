namespace MelveVia.Migrate.Migration.ExchangeWS.PowerShell;

/// <summary>
///     The <see cref="UserFields" /> class is used to map all the Office365 user attribute names
/// </summary>
public class UserFields
{
    /// <summary>
    ///     PSComputerName: Linked source PSComputerName
    /// </summary>
    public const string PSComputerName = "PSComputerName";

    /// <summary>
    ///     RunspaceId: Linked source RunspaceId
    /// </summary>
    public const string RunspaceId = "RunspaceId";

    /// <summary>
    ///     IsSecurityPrincipal: Linked source IsSecurityPrincipal
    /// </summary>
    public const string IsSecurityPrincipal = "IsSecurityPrincipal";

    /// <summary>
    ///     SamAccountName: Linked source SamAccountName
    /// </summary>
    public const string SamAccountName = "SamAccountName";

    /// <summary>
    ///     Sid: Linked source Sid
    /// </summary>
    public const string Sid = "Sid";

    /// <summary>
    ///     SidHistory: Previous domain Sid
    /// </summary>
    public const string SidHistory = "SidHistory";

    /// <summary>
    ///     UserPrincipalName: User sign-in name or Email prefix
    /// </summary>
    public const string UserPrincipalName = "UserPrincipalName";

    /// <summary>
    ///     ResetPasswordOnNextLogon: Password should be reset on next login
    /// </summary>
    public const string ResetPasswordOnNextLogon = "ResetPasswordOnNextLogon";

    /// <summary>
    ///     CertificateSubject: Certificate Subject
    /// </summary>
    public const string CertificateSubject = "CertificateSubject";

    /// <summary>
    ///     RemotePowerShellEnabled: Remote Powershell enabled
    /// </summary>
    public const string RemotePowerShellEnabled = "RemotePowerShellEnabled";

    /// <summary>
    ///     WindowsLiveID: Windows live ID
    /// </summary>
    public const string WindowsLiveID = "WindowsLiveID";

    /// <summary>
    ///     MicrosoftOnlineServicesID: Online services ID (Email address-Password)
    /// </summary>
    public const string MicrosoftOnlineServicesID = "MicrosoftOnlineServicesID";

    /// <summary>
    ///     NetID: Net ID
    /// </summary>
    public const string NetID = "NetID";

    /// <summary>
    ///     UserAccountControl: User account control
    /// </summary>
    public const string UserAccountControl = "UserAccountControl";

    /// <summary>
    ///     OrganizationalUnit: Organizational Unit
    /// </summary>
    public const string OrganizationalUnit = "OrganizationalUnit";

    /// <summary>
    ///     IsLinked: If IsLinked is FALSE it is a primary account, otherwise IsLinked user (linked remote user) is a secondary
    /// </summary>
    public const string IsLinked = "IsLinked";

    /// <summary>
    ///     LinkedMasterAccount: LinkedMasterAccount
    /// </summary>
    public const string LinkedMasterAccount = "LinkedMasterAccount";

    /// <summary>
    ///     AssistantName: User's Secretary
    /// </summary>
    public const string AssistantName = "AssistantName";

    /// <summary>
    ///     City: User's City name
    /// </summary>
    public const string City = "City";

    /// <summary>
    ///     Company: User's Company name
    /// </summary>
    public const string Company = "Company";

    /// <summary>
    ///     CountryOrRegion: User's Country or Region
    /// </summary>
    public const string CountryOrRegion = "CountryOrRegion";

    /// <summary>
    ///     Department: User's Department
    /// </summary>
    public const string Department = "Department";

    /// <summary>
    ///     DirectReports: Has DirectReports array of names
    /// </summary>
    public const string DirectReports = "DirectReports";

    /// <summary>
    ///     DisplayName: Display name
    /// </summary>
    public const string DisplayName = "DisplayName";

    /// <summary>
    ///     Fax: Fax number
    /// </summary>
    public const string Fax = "Fax";

    /// <summary>
    ///     FirstName: First name
    /// </summary>
    public const string FirstName = "FirstName";

    /// <summary>
    ///     HomePhone: Home phone number
    /// </summary>
    public const string HomePhone = "HomePhone";

    /// <summary>
    ///     Initials: Initial characters
    /// </summary>
    public const string Initials = "Initials";

    /// <summary>
    ///     LastName: Last name
    /// </summary>
    public const string LastName = "LastName";

    /// <summary>
    ///     Manager: Manager
    /// </summary>
    public const string Manager = "Manager";

    /// <summary>
    ///     MobilePhone: Mobile phone number
    /// </summary>
    public const string MobilePhone = "MobilePhone";

    /// <summary>
    ///     Notes: Notes
    /// </summary>
    public const string Notes = "Notes";

    /// <summary>
    ///     Office: Office
    /// </summary>
    public const string Office = "Office";

    /// <summary>
    ///     OtherFax: Other facsimile telephone numbers
    /// </summary>
    public const string OtherFax = "OtherFax";

    /// <summary>
    ///     OtherHomePhone: Other home telephone numbers
    /// </summary>
    public const string OtherHomePhone = "OtherHomePhone";

    /// <summary>
    ///     OtherTelephone: Other telephone numbers
    /// </summary>
    public const string OtherTelephone = "OtherTelephone";

    /// <summary>
    ///     Pager: Pager number
    /// </summary>
    public const string Pager = "Pager";

    /// <summary>
    ///     Phone: Telephone number
    /// </summary>
    public const string Phone = "Phone";

    /// <summary>
    ///     PhoneticDisplayName: Phonetic display name
    /// </summary>
    public const string PhoneticDisplayName = "PhoneticDisplayName";

    /// <summary>
    ///     PostalCode: Postal code
    /// </summary>
    public const string PostalCode = "PostalCode";

    /// <summary>
    ///     PostOfficeBox: PostOffice Box
    /// </summary>
    public const string PostOfficeBox = "PostOfficeBox";

    /// <summary>
    ///     RecipientType: Recipient type
    /// </summary>
    public const string RecipientType = "RecipientType";

    /// <summary>
    ///     RecipientTypeDetails: Recipient type details
    /// </summary>
    public const string RecipientTypeDetails = "RecipientTypeDetails";

    /// <summary>
    ///     SimpleDisplayName: Simple display name
    /// </summary>
    public const string SimpleDisplayName = "SimpleDisplayName";

    /// <summary>
    ///     StateOrProvince: Province or State
    /// </summary>
    public const string StateOrProvince = "StateOrProvince";

    /// <summary>
    ///     StreetAddress: Street address
    /// </summary>
    public const string StreetAddress = "StreetAddress";

    /// <summary>
    ///     Title: Title
    /// </summary>
    public const string Title = "Title";

    /// <summary>
    ///     UMDialPlan: UM dial plan
    /// </summary>
    public const string UMDialPlan = "UMDialPlan";

    /// <summary>
    ///     UMDtmfMap: UM DTMF map
    /// </summary>
    public const string UMDtmfMap = "UMDtmfMap";

    /// <summary>
    ///     AllowUMCallsFromNonUsers: Allow UM calls from non users
    /// </summary>
    public const string AllowUMCallsFromNonUsers = "AllowUMCallsFromNonUsers";

    /// <summary>
    ///     WebPage: Web page
    /// </summary>
    public const string WebPage = "WebPage";

    /// <summary>
    ///     TelephoneAssistant: Telephone assistant
    /// </summary>
    public const string TelephoneAssistant = "TelephoneAssistant";

    /// <summary>
    ///     WindowsEmailAddress: Windows email address
    /// </summary>
    public const string WindowsEmailAddress = "WindowsEmailAddress";

    /// <summary>
    ///     UMCallingLineIds: UM calling lineIds
    /// </summary>
    public const string UMCallingLineIds = "UMCallingLineIds";

    /// <summary>
    ///     SeniorityIndex: Seniority index
    /// </summary>
    public const string SeniorityIndex = "SeniorityIndex";

    /// <summary>
    ///     VoiceMailSettings: Voice mail settings
    /// </summary>
    public const string VoiceMailSettings = "VoiceMailSettings";

    /// <summary>
    ///     IsValid: IsValid?
    /// </summary>
    public const string IsValid = "IsValid";

    /// <summary>
    ///     ExchangeVersion: Exchange version
    /// </summary>
    public const string ExchangeVersion = "ExchangeVersion";

    /// <summary>
    ///     Name: Name
    /// </summary>
    public const string Name = "Name";

    /// <summary>
    ///     DistinguishedName: Distinguished name
    /// </summary>
    public const string DistinguishedName = "DistinguishedName";

    /// <summary>
    ///     Identity: Identity
    /// </summary>
    public const string Identity = "Identity";

    /// <summary>
    ///     Guid: Globally unique ID across all supported Exchange organizations and across all different Exchange platforms. It is case-insensitive.
    /// </summary>
    public const string Guid = "Guid";

    /// <summary>
    ///     ObjectCategory: Object category
    /// </summary>
    public const string ObjectCategory = "ObjectCategory";

    /// <summary>
    ///     ObjectClass: LDAP object class
    /// </summary>
    public const string ObjectClass = "ObjectClass";

    /// <summary>
    ///     WhenChanged: Time this recipient is changed
    /// </summary>
    public const string WhenChanged = "WhenChanged";

    /// <summary>
    ///     WhenCreated: Time this recipient is created
    /// </summary>
    public const string WhenCreated = "WhenCreated";

    /// <summary>
    ///     WhenChangedUTC: (Local user time) Time this recipient is changed
    /// </summary>
    public const string WhenChangedUTC = "WhenChangedUTC";

    /// <summary>
    ///     WhenCreatedUTC: (Local user time) Time this recipient is created
    /// </summary>
    public const string WhenCreatedUTC = "WhenCreatedUTC";

    /// <summary>
    ///     OrganizationId: Exchange server organization ID
    /// </summary>
    public const string OrganizationId = "OrganizationId";

    /// <summary>
    ///     OriginatingServer: Originating server
    /// </summary>
    public const string OriginatingServer = "OriginatingServer";

    /// <summary>
    ///     PrimarySmtpAddress: PrimarySmtpAddress
    /// </summary>
    public const string PrimarySmtpAddress = "PrimarySmtpAddress";
}
