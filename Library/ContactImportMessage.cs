/*
 * Converts contacts in both directions between the Exchange Web Services Contact type and the
 * application's InternalContact, and carries a converted Contact inside an import message. Export
 * goes through ConvertToInternalContact or CreateContactFromMailbox; ConvertToInternalContact
 * hands off to CreateContactFromContact, which copies non-empty fields, picks a display name and
 * normalises email addresses through GetEmailAddress. GetEmailAddress accepts an address that
 * validates once any leading prefix up to a colon is dropped; otherwise it asks the Exchange
 * service to resolve the name and picks a candidate by prefix. Import goes through
 * ConvertToExchangeContact, which builds a new ContactImportMessage, fills its Contact from the
 * InternalContact and tags it with an extended property derived from the metadata id. Email and
 * instant messenger entries travel as "address:flag" strings, with the flag written as True or
 * False for email and left empty for IM.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Configuration = MelveVia.Migrate.Migration.Core.Configuration;
using ExchangeService = MelveVia.Migrate.Migration.ExchangeWS.ExchangeService;

internal sealed partial class ContactImportMessage : ImportMessageBase
{
    /// <summary>
    /// Passes the id and attachment count straight to the base message; the Contact payload is
    /// attached later through SetContact, so GetContact returns null until that happens.
    /// </summary>
    public ContactImportMessage(string id, int numAttachments)
        : base(id, numAttachments)
    {
    }

    /// <summary>
    /// Shared by every static conversion in this class; most messages are Debug or Trace, while
    /// resolution failures are logged at Warn.
    /// </summary>
    private static readonly Logger Logger = LogManager.GetLogger("ExchangeWSImportContact");

    /// <summary>
    /// The Exchange contact carried by this message; ConvertToExchangeContact stores a fresh
    /// instance first and then fills it through the reference returned by GetContact.
    /// </summary>
    private Contact contact;

    public Contact GetContact()
    {
        return contact;
    }

    public void SetContact(Contact contact)
    {
        this.contact = contact;
    }

    /// <summary>
    /// Formats an item id.
    /// </summary>
    /// <param name="id"> Identifier for the identifier. </param>
    /// <param name="folderId"> Identifier for the folder. </param>
    /// <returns> The formatted item id. </returns>
    public static string FormatItemId(string id, string folderId)
    {
        // Joins the two ids with a dot, so id "abc" in folder "f1" gives "abc.f1"; string.Format
        // writes a null argument as empty text, so a null folder gives "abc.".
        return string.Format("{0}.{1}", id, folderId);
    }

    /// <summary>
    /// Convert Exchange Contact to Casper InternalContact (Backup use).
    /// </summary>
    /// <param name="configuration"> The configuration. </param>
    /// <param name="service"> The service. </param>
    /// <param name="contact"> The contact. </param>
    /// <param name="folderId"> Identifier for the folder. </param>
    /// <param name="ignoreCorpDirContacts"> Ignore CorpDir Contacts. </param>
    /// <returns> An InternalContact. </returns>
    public static InternalContact ConvertToInternalContact(Configuration configuration, ExchangeService service, Contact contact, string folderId, bool ignoreCorpDirContacts)
    {
        // A contact without an ItemId gets an empty Id instead of a folder-qualified one, but the
        // conversion still goes ahead.
        string itemId = contact.ItemId == null ? string.Empty : FormatItemId(contact.ItemId.Id, folderId);
        // No GAL mailbox is passed, so the email list starts with the contact's own Email1 to
        // Email3, and the first one that validates becomes primary.
        return CreateContactFromContact(configuration, service, contact, null, folderId, itemId, ignoreCorpDirContacts);
    }

    /// <summary>
    /// Convert Exchange GAL Mailbox to Casper InternalContact (Memory Casper Import use).
    /// </summary>
    /// <param name="configuration"> The configuration. </param>
    /// <param name="service"> The service. </param>
    /// <param name="resolution"> The resolution. </param>
    /// <param name="folderId"> Identifier for the folder. </param>
    /// <param name="ownerAddress"> The owner address. </param>
    /// <returns>  An InternalContact. </returns>
    public static InternalContact CreateContactFromMailbox(Configuration configuration, ExchangeService service, Mailbox resolution, string folderId, string ownerAddress)
    {
        Logger.Debug("URI (Exchange WS Export Memory Casper Import Conversion Metadata Document ID) {0}: {1}",
                ownerAddress, resolution.EmailAddress);

        // Unlike CreateContactFromContact, the Id here is the owner address rather than an item
        // id, and only the display name and at most one email address are filled.
        InternalContact iContact = new InternalContact(configuration, folderId);
        iContact.Id = ownerAddress;

        iContact.DisplayName = resolution.Name;

        string emailAddress = GetEmailAddress(configuration.ExchangeWsPrimaryContactType, service, resolution.EmailAddress);
        Logger.Debug("Converted {0} into {1}", resolution.EmailAddress, emailAddress);

        // The address is added only when the result validates, and it is always flagged True and
        // added as primary; otherwise the contact has a name but no email entry.
        if (StringUtil.IsValidEmail(emailAddress))
        {
            // Add the GAL/Personal Contact Mailbox Primary / Casper User (Owner) Email Address.
            iContact.AddEmailAddress(string.Format("{0}:{1}", emailAddress, true), true);
        }

        return iContact;
    }

    /// <summary>
    /// Convert Exchange GAL/Personal Contact to Casper InternalContact (File System Casper Import use and Memory Casper Import use).
    /// </summary>
    /// <param name="configuration"> The configuration. </param>
    /// <param name="service"> The service. </param>
    /// <param name="contact"> The contact. </param>
    /// <param name="galMailbox"> The GAL Mailbox. </param>
    /// <param name="folderId"> Identifier for the folder. </param>
    /// <param name="itemId"> Identifier for the item. </param>
    /// <param name="ignoreCorpDirContacts"> Ignore CorpDir Contacts. </param>
    /// <returns> An InternalContact. </returns>
    public static InternalContact CreateContactFromContact(Configuration configuration, ExchangeService service, Contact contact, Mailbox galMailbox, string folderId, string itemId, bool ignoreCorpDirContacts)
    {
        Logger.Debug("URI (Exchange WS Export Contact Conversion Metadata Document ID): {0}", itemId);

        // The folder id goes to the InternalContact constructor, and the Id is the caller's item
        // id, which is empty when the source had no ItemId.
        InternalContact iContact = new InternalContact(configuration, folderId);
        iContact.Id = itemId;

        // Scalar fields are copied only when non-empty, so a property keeps whatever default
        // InternalContact gives it when Exchange has no value.
        if (!string.IsNullOrEmpty(contact.GivenName))
        {
            iContact.ForeName = contact.GivenName;
        }
        if (!string.IsNullOrEmpty(contact.Surname))
        {
            iContact.SurName = contact.Surname;
        }
        if (!string.IsNullOrEmpty(contact.MiddleName))
        {
            iContact.MiddleName = contact.MiddleName;
        }
        if (!string.IsNullOrEmpty(contact.Generation))
        {
            iContact.Postfix = contact.Generation;
        }
        if (!string.IsNullOrEmpty(contact.Nickname))
        {
            iContact.Nickname = contact.Nickname;
        }
        // CompleteName is applied after the flat name fields, so any non-empty part here
        // overwrites the matching GivenName, Surname, MiddleName, Generation or Nickname value;
        // Title exists only here and is the only source for Prefix.
        if (contact.CompleteName != null)
        {
            if (!string.IsNullOrEmpty(contact.CompleteName.FirstName))
            {
                iContact.ForeName = contact.CompleteName.FirstName;
            }
            if (!string.IsNullOrEmpty(contact.CompleteName.LastName))
            {
                iContact.SurName = contact.CompleteName.LastName;
            }
            if (!string.IsNullOrEmpty(contact.CompleteName.MiddleName))
            {
                iContact.MiddleName = contact.CompleteName.MiddleName;
            }
            if (!string.IsNullOrEmpty(contact.CompleteName.Suffix))
            {
                iContact.Postfix = contact.CompleteName.Suffix;
            }
            if (!string.IsNullOrEmpty(contact.CompleteName.Title))
            {
                iContact.Prefix = contact.CompleteName.Title;
            }
            if (!string.IsNullOrEmpty(contact.CompleteName.Nickname))
            {
                iContact.Nickname = contact.CompleteName.Nickname;
            }
        }

        // Plain comments come from the first available source: BodyPlainText, then BodyHtmlText
        // with its markup stripped, then Body.Text handled by its type; a Body whose type is
        // neither Text nor Html leaves Comments unset.
        if (!string.IsNullOrEmpty(contact.BodyPlainText))
        {
            iContact.Comments = contact.BodyPlainText;
        }
        else if (!string.IsNullOrEmpty(contact.BodyHtmlText))
        {
            iContact.Comments = StringUtil.StripHtmlAgility(contact.BodyHtmlText, false);
        }
        else if (contact.Body != null && !string.IsNullOrEmpty(contact.Body.Text))
        {
            if (contact.Body.Type == BodyType.Text)
            {
                iContact.Comments = contact.Body.Text;
            }
            else if (contact.Body.Type == BodyType.Html)
            {
                iContact.Comments = StringUtil.StripHtmlAgility(contact.Body.Text, false);
            }
        }

        // HtmlComments is filled independently of Comments, so a contact with both plain and HTML
        // bodies keeps both, while a plain-text-only Body leaves HtmlComments empty.
        if (!string.IsNullOrEmpty(contact.BodyHtmlText))
        {
            iContact.HtmlComments = contact.BodyHtmlText;
        }
        else if (contact.Body != null && !string.IsNullOrEmpty(contact.Body.Text) && contact.Body.Type == BodyType.Html)
        {
            iContact.HtmlComments = contact.Body.Text;
        }

        if (!string.IsNullOrEmpty(contact.Profession))
        {
            iContact.Profession = contact.Profession;
        }
        // DateTime.MinValue marks an unset birthday; a set one is stored both raw and as
        // yyyy-MM-dd text, so 7 March 1980 becomes "1980-03-07", formatted with a culture built
        // from a resolved name.
        if (contact.Birthday != DateTime.MinValue)
        {
            iContact.RawBirthday = contact.Birthday;
            iContact.TextBirthDay = contact.Birthday.ToString("yyyy-MM-dd", new CultureInfo(StringResolver.GetString(1588464224)));
        }

        // Business address fields map to the Work fields, both the combined BusinessAddress text
        // and each of its components.
        if (!string.IsNullOrEmpty(contact.BusinessAddress))
        {
            iContact.WorkAddress = contact.BusinessAddress;
        }
        if (!string.IsNullOrEmpty(contact.BusinessAddressStreet))
        {
            iContact.WorkAddressStreet = contact.BusinessAddressStreet;
        }
        if (!string.IsNullOrEmpty(contact.BusinessAddressCity))
        {
            iContact.WorkAddressCity = contact.BusinessAddressCity;
        }
        if (!string.IsNullOrEmpty(contact.BusinessAddressState))
        {
            iContact.WorkAddressState = contact.BusinessAddressState;
        }
        if (!string.IsNullOrEmpty(contact.BusinessAddressCountry))
        {
            iContact.WorkAddressCountry = contact.BusinessAddressCountry;
        }
        if (!string.IsNullOrEmpty(contact.BusinessAddressPostalCode))
        {
            iContact.WorkAddressPostCode = contact.BusinessAddressPostalCode;
        }

        // Other and home addresses follow the same rule, component by component, with PostalCode
        // mapped to PostCode.
        if (!string.IsNullOrEmpty(contact.OtherAddress))
        {
            iContact.OtherAddress = contact.OtherAddress;
        }
        if (!string.IsNullOrEmpty(contact.OtherAddressStreet))
        {
            iContact.OtherAddressStreet = contact.OtherAddressStreet;
        }
        if (!string.IsNullOrEmpty(contact.OtherAddressCity))
        {
            iContact.OtherAddressCity = contact.OtherAddressCity;
        }
        if (!string.IsNullOrEmpty(contact.OtherAddressState))
        {
            iContact.OtherAddressState = contact.OtherAddressState;
        }
        if (!string.IsNullOrEmpty(contact.OtherAddressCountry))
        {
            iContact.OtherAddressCountry = contact.OtherAddressCountry;
        }
        if (!string.IsNullOrEmpty(contact.OtherAddressPostalCode))
        {
            iContact.OtherAddressPostCode = contact.OtherAddressPostalCode;
        }

        if (!string.IsNullOrEmpty(contact.HomeAddress))
        {
            iContact.HomeAddress = contact.HomeAddress;
        }
        if (!string.IsNullOrEmpty(contact.HomeAddressStreet))
        {
            iContact.HomeAddressStreet = contact.HomeAddressStreet;
        }
        if (!string.IsNullOrEmpty(contact.HomeAddressCity))
        {
            iContact.HomeAddressCity = contact.HomeAddressCity;
        }
        if (!string.IsNullOrEmpty(contact.HomeAddressState))
        {
            iContact.HomeAddressState = contact.HomeAddressState;
        }
        if (!string.IsNullOrEmpty(contact.HomeAddressCountry))
        {
            iContact.HomeAddressCountry = contact.HomeAddressCountry;
        }
        if (!string.IsNullOrEmpty(contact.HomeAddressPostalCode))
        {
            iContact.HomeAddressPostCode = contact.HomeAddressPostalCode;
        }

        // Uses the same MinValue sentinel as the birthday, so an unset anniversary is not copied.
        if (contact.WeddingAnniversary != DateTime.MinValue)
        {
            iContact.Anniversary = contact.WeddingAnniversary;
        }


        // Personal and organisational fields are renamed on the way across, for example JobTitle
        // to Title, OfficeLocation to Location and CompanyName to Organisation.
        if (!string.IsNullOrEmpty(contact.SpouseName))
        {
            iContact.Spouse = contact.SpouseName;
        }
        if (!string.IsNullOrEmpty(contact.AssistantName))
        {
            iContact.Assistant = contact.AssistantName;
        }
        if (!string.IsNullOrEmpty(contact.JobTitle))
        {
            iContact.Title = contact.JobTitle;
        }
        if (!string.IsNullOrEmpty(contact.Department))
        {
            iContact.Department = contact.Department;
        }
        if (!string.IsNullOrEmpty(contact.Manager))
        {
            iContact.Manager = contact.Manager;
        }
        if (!string.IsNullOrEmpty(contact.OfficeLocation))
        {
            iContact.Location = contact.OfficeLocation;
        }
        if (!string.IsNullOrEmpty(contact.CompanyName))
        {
            iContact.Organisation = contact.CompanyName;
        }

        // Phone numbers map one to one by role, for example BusinessFax to FaxNumber and HomeFax
        // to HomeFaxNumber, and each is copied only when non-empty.
        if (!string.IsNullOrEmpty(contact.BusinessPhone))
        {
            iContact.OfficePhoneNumber = contact.BusinessPhone;
        }
        if (!string.IsNullOrEmpty(contact.BusinessPhone2))
        {
            iContact.OfficePhoneNumber2 = contact.BusinessPhone2;
        }
        if (!string.IsNullOrEmpty(contact.BusinessFax))
        {
            iContact.FaxNumber = contact.BusinessFax;
        }

        if (!string.IsNullOrEmpty(contact.HomePhone))
        {
            iContact.HomePhoneNumber = contact.HomePhone;
        }
        if (!string.IsNullOrEmpty(contact.HomePhone2))
        {
            iContact.HomePhoneNumber2 = contact.HomePhone2;
        }
        if (!string.IsNullOrEmpty(contact.HomeFax))
        {
            iContact.HomeFaxNumber = contact.HomeFax;
        }

        if (!string.IsNullOrEmpty(contact.MobilePhone))
        {
            iContact.MobilePhoneNumber = contact.MobilePhone;
        }
        if (!string.IsNullOrEmpty(contact.Pager))
        {
            iContact.PagerNumber = contact.Pager;
        }

        if (!string.IsNullOrEmpty(contact.OtherPhone))
        {
            iContact.OtherPhoneNumber = contact.OtherPhone;
        }
        if (!string.IsNullOrEmpty(contact.CallbackPhone))
        {
            iContact.CallbackPhoneNumber = contact.CallbackPhone;
        }
        if (!string.IsNullOrEmpty(contact.AssistantPhone))
        {
            iContact.AssistantPhoneNumber = contact.AssistantPhone;
        }
        if (!string.IsNullOrEmpty(contact.CarPhone))
        {
            iContact.CarPhoneNumber = contact.CarPhone;
        }
        if (!string.IsNullOrEmpty(contact.CompanyPhone))
        {
            iContact.CompanyPhoneNumber = contact.CompanyPhone;
        }

        // BusinessHomePage is stored as WorkWebSite and is also one of the display name fallbacks
        // below.
        if (!string.IsNullOrEmpty(contact.BusinessHomePage))
        {
            iContact.WorkWebSite = contact.BusinessHomePage;
        }

        // Marks whether the next valid address added is the first one; the GAL mailbox, Email1 and
        // Email2 clear it once they add an address, so when any valid address exists exactly one
        // entry carries the primary flag.
        bool isPrimaryEmailAddress = true;

        // Values read from the ContentClassId extended property are written to the trace log, a
        // count followed by one line per value.
        IList<string> imAddresses = GetExtendedProperty(contact);
        if (imAddresses != null && imAddresses.Count > 0)
        {
            Logger.Trace("URI (Exchange WS Export ExtendedAddress Count) {0}", imAddresses.Count);

            foreach (string ima in imAddresses)
            {
                Logger.Trace("URI (Exchange WS Export ExtendedAddress): {0}", ima);
            }
        }

        // When given and valid after resolution, the GAL mailbox address is added first and takes
        // the primary slot, so the contact's own Email1 address becomes a secondary entry in that
        // case.
        if (galMailbox != null && !string.IsNullOrEmpty(galMailbox.EmailAddress))
        {
            string emailAddress = GetEmailAddress(configuration.ExchangeWsPrimaryContactType, service,
                galMailbox.EmailAddress);
            Logger.Debug(StringResolver.GetString(1588464319), galMailbox.EmailAddress, emailAddress);

            if (StringUtil.IsValidEmail(emailAddress))
            {
                iContact.AddEmailAddress(string.Format("{0}:{1}", emailAddress, true), true);
                isPrimaryEmailAddress = false;
            }
        }

        if (!string.IsNullOrEmpty(contact.Email1Address))
        {
            string emailAddress = GetEmailAddress(configuration.ExchangeWsPrimaryContactType, service,
                contact.Email1Address);
            Logger.Debug("Converted {0} into {1}", contact.Email1Address, emailAddress);

            if (StringUtil.IsValidEmail(emailAddress))
            {
                iContact.AddEmailAddress(string.Format("{0}:{1}", emailAddress, isPrimaryEmailAddress),
                    isPrimaryEmailAddress);
                isPrimaryEmailAddress = false;
            }
        }

        if (!string.IsNullOrEmpty(contact.Email2Address))
        {
            string emailAddress = GetEmailAddress(configuration.ExchangeWsPrimaryContactType, service,
                contact.Email2Address);
            Logger.Debug("Converted {0} into {1}", contact.Email2Address, emailAddress);

            if (StringUtil.IsValidEmail(emailAddress))
            {
                iContact.AddEmailAddress(string.Format("{0}:{1}", emailAddress, isPrimaryEmailAddress),
                    isPrimaryEmailAddress);
                isPrimaryEmailAddress = false;
            }
        }

        // Email3 does not clear the flag because no address is added after it.
        if (!string.IsNullOrEmpty(contact.Email3Address))
        {
            string emailAddress = GetEmailAddress(configuration.ExchangeWsPrimaryContactType, service,
                contact.Email3Address);
            Logger.Debug("Converted {0} into {1}", contact.Email3Address, emailAddress);

            if (StringUtil.IsValidEmail(emailAddress))
            {
                iContact.AddEmailAddress(string.Format("{0}:{1}", emailAddress, isPrimaryEmailAddress),
                    isPrimaryEmailAddress);
            }
        }

        // Only when both the caller's flag and the configuration ask for it is the EmailAddress
        // value checked against the directory; if the check reports a Contact-type mailbox, the
        // whole list is replaced by that one address flagged True, dropping every other entry.
        if (ignoreCorpDirContacts && configuration.ExcludeGroupGALContactAliases)
        {
            if (IsGroupOrGAL(service, iContact.EmailAddress))
            {
                // This is the CorpDir A/C!
                iContact.EmailAddresses = new List<string>
                {
                    string.Format("{0}:{1}", iContact.EmailAddress, true)
                };
            }
        }

        if (!string.IsNullOrEmpty(contact.InstantMessengerAddress1))
        {
            iContact.ImAddresses.Add(string.Format("{0}:{1}", contact.InstantMessengerAddress1, string.Empty));
        }
        if (!string.IsNullOrEmpty(contact.InstantMessengerAddress2))
        {
            iContact.ImAddresses.Add(string.Format("{0}:{1}", contact.InstantMessengerAddress2, string.Empty));
        }
        if (!string.IsNullOrEmpty(contact.InstantMessengerAddress3))
        {
            iContact.ImAddresses.Add(string.Format("{0}:{1}", contact.InstantMessengerAddress3, string.Empty));
        }

        // Fallback order for the display name: the contact's own value, the GAL mailbox name,
        // "Surname, Forename", the EmailAddress value, company, home page, department, job title,
        // office location, and finally the literal Unknown. Example: with no DisplayName or GAL
        // mailbox, ForeName Ann and SurName Lee give "Lee, Ann".
        if (!string.IsNullOrEmpty(contact.DisplayName))
        {
            iContact.DisplayName = contact.DisplayName;
        }
        else
        {
            Logger.Debug("URI (Exchange WS Export Display Name Not Present)");

            if (galMailbox != null && !string.IsNullOrEmpty(galMailbox.Name))
            {
                iContact.DisplayName = galMailbox.Name;
            }
            else if (!string.IsNullOrWhiteSpace(iContact.ForeName) && !string.IsNullOrWhiteSpace(iContact.SurName))
            {
                // Needs non-whitespace text in both name parts; a contact with only a surname
                // falls through to the email fallback.
                iContact.DisplayName = iContact.SurName + ", " + iContact.ForeName;
            }
            else if (!string.IsNullOrEmpty(iContact.EmailAddress))
            {
                iContact.DisplayName = iContact.EmailAddress;
            }
            else if (!string.IsNullOrEmpty(contact.CompanyName))
            {
                iContact.DisplayName = contact.CompanyName;
            }
            else if (!string.IsNullOrEmpty(contact.BusinessHomePage))
            {
                iContact.DisplayName = contact.BusinessHomePage;
            }
            else if (!string.IsNullOrEmpty(contact.Department))
            {
                iContact.DisplayName = contact.Department;
            }
            else if (!string.IsNullOrEmpty(contact.JobTitle))
            {
                iContact.DisplayName = contact.JobTitle;
            }
            else if (!string.IsNullOrEmpty(contact.OfficeLocation))
            {
                iContact.DisplayName = contact.OfficeLocation;
            }
            else
            {
                iContact.DisplayName = "Unknown";
            }
        }

        // FileAsMapping is stored as the enum's integer value, and only when FileAs itself is
        // non-empty; ConvertToExchangeContact casts it back.
        if (!string.IsNullOrEmpty(contact.FileAs))
        {
            iContact.FileAs = contact.FileAs;
            // Convert.ToInt32 accepts the boxed enum and returns its underlying number, which the
            // InternalContact keeps as a plain int.
            iContact.FileAsMapping = Convert.ToInt32(contact.FileAsMapping);
        }

        return iContact;
    }

    /// <summary>
    /// Gets an extended property.
    /// </summary>
    /// <param name="contact"> The contact. </param>
    /// <returns> The ExtendedProperty value. </returns>
    private static IList<string> GetExtendedProperty(Contact contact)
    {
        // Returns the Values of the first extended property whose path is a PropertyId matching
        // both the Set and the Id of PropertyDefinitions.ContentClassId, or null when none
        // matches; properties with any other path type are skipped.
        IList<string> imAddresses = null;

        foreach (ExtendedProperty property in contact.ExtendedProperties)
        {
            if (property.PropertyPath is PropertyId propertyId)
            {
                if (propertyId.Set == PropertyDefinitions.ContentClassId.Set && propertyId.Id == PropertyDefinitions.ContentClassId.Id)
                {
                    // The loop stops at the first match, so a later property with the same Set and
                    // Id is never read.
                    imAddresses = property.Values;

                    break;
                }
            }
        }

        return imAddresses;
    }

    /// <summary>
    /// Gets an email parts.
    /// </summary>
    /// <param name="emailAddress"> The email address. </param>
    /// <param name="emailAddress1"> The email address 1. </param>
    /// <param name="emailAddress1DisplayName"> The email address 1 display name. </param>
    /// <param name="exchangeAddress"> The exchange address. </param>
    private static void GetEmailParts(string emailAddress, out string emailAddress1,
                out string emailAddress1DisplayName, out bool exchangeAddress)
    {
        // Every output starts as null or false, so an input without a colon returns nothing
        // parsed.
        emailAddress1 = null;
        emailAddress1DisplayName = null;
        exchangeAddress = false;

        int index = emailAddress.IndexOf(':');

        if (index != -1)
        {
            emailAddress1 = emailAddress.Substring(0, index);
            if (StringResolver.GetString(1588474485).Equals(emailAddress1))
            {
                exchangeAddress = true;
            }

            // Everything after the first colon is kept, including any further colons, and it is
            // discarded to null unless the whole remainder validates as an email address.
            emailAddress1DisplayName = emailAddress.Substring(index + 1);
            if (!StringUtil.IsValidEmail(emailAddress1DisplayName))
            {
                emailAddress1DisplayName = null;
            }
        }
    }

    /// <summary>
    /// Is this the CorpDir (FYI) A/C.
    /// </summary>
    /// <param name="service"> The service. </param>
    /// <param name="emailAddress"> The email address. </param>
    /// <returns> True if GAL mailbox, false if not. </returns>
    private static bool IsGroupOrGAL(ExchangeService service, string emailAddress)
    {
        // Any failure, including a null address or a service error, is logged as a warning and
        // reported as false, so the caller keeps its full email list.
        try
        {
            // Skip any resolved ":".
            var colonPosition = emailAddress.IndexOf(':');
            var emailAddress2 = colonPosition > 0
                ? emailAddress.Substring(colonPosition + 1)
                : emailAddress;

            Logger.Debug("URI (Exchange WS Export Check if {0} is a Group or GAL)", emailAddress);
            // Resolutions without a Mailbox are ignored; the first mailbox whose type is Contact
            // ends the search with true, and a mailbox of any other type lets the loop go on to
            // the next resolution.
            foreach (var mailbox in service.ResolveName(emailAddress2, ResolveNamesSearchScope.ActiveDirectoryContacts, true, 0)
                .Resolutions
                .Cast<Resolution>()
                .Where(v => v.Mailbox != null)
                .Select(v => v.Mailbox))
            {
                Logger.Debug("URI (Exchange WS Export {0} is a {1} mailbox)", emailAddress, mailbox.Type);
                if (mailbox.Type == MailboxType.Contact)
                {
                    // An empty resolution set, or one with no Contact-type mailbox, falls through
                    // to the false result below.
                    return true;
                }
            }
        }
        catch (Exception e)
        {
            Logger.Warn("URI (Exchange WS Export Exception determining if {0} is a Group or GAL): {1}", emailAddress, e);
        }
        return false;
    }

    /// <summary>
    /// Gets an email address.
    /// </summary>
    /// <param name="primaryContactType"> The primary contact type. </param>
    /// <param name="service"> The service. </param>
    /// <param name="email"> The email. </param>
    /// <returns> The EmailAddress value. </returns>
    private static string GetEmailAddress(PrimaryContactType primaryContactType, ExchangeService service, string email)
    {
        // Skip any resolved ":".
        var colonPosition = email.IndexOf(':');
        // The same prefix rule as IsGroupOrGAL applies, but here IndexOf runs outside the try
        // block, so email must not be null.
        var emailAddress = colonPosition > 0
            ? email.Substring(colonPosition + 1)
            : email;

        // Check for valid email address.
        if (StringUtil.IsValidEmail(emailAddress))
        {
            Logger.Debug("URI (Exchange WS Export Email Address accepted) {0}", emailAddress);
            // An address that already validates is returned without contacting the server.
            return emailAddress;
        }

        // Otherwise attempt resolution.
        try
        {
            Logger.Debug("URI (Exchange WS Export Email Address requires resolution) {0}", email);
            // Resolution uses the stripped value, while the log line above shows the original
            // input with any prefix.
            var response = service.ResolveName(emailAddress, ResolveNamesSearchScope.ActiveDirectoryContacts, true, 0);
            Logger.Debug("URI (Exchange WS Export Find Email Address) {0}", response.Resolutions.Count);

            // The resolutions are materialised into a list so that the prefix search and the SMTP
            // fallback both work on the same set.
            var resolutions = response.Resolutions.Cast<Resolution>().ToList();
            Logger.Debug("URI (Exchange WS Export Find Email Address) {0}", resolutions.Count);

            // Try primary email address.
            var example = GetExampleEmailAddress(primaryContactType, email, resolutions);

            // Fall back to SMTP address.
            if (string.IsNullOrEmpty(example))
            {
                // The fallback runs only when the prefix-based pick found nothing; whatever it
                // returns, including null or empty, is returned as is rather than the stripped
                // input.
                example = GetExampleSMTPAddress(service, primaryContactType, email, resolutions);
            }

            return example;
        }
        catch (Exception ex)
        {
            // Only the exception message is logged; the stripped input returned below has already
            // failed validation, so each caller's own IsValidEmail check rejects it.
            Logger.Warn("URI (Exchange WS Export Unable to resolve contact email address for) {0}", ex.Message);
        }

        return emailAddress;
    }

    private static List<string> PossibleExampleEmailAddresses(string email, Resolution resolution)
    {
        // Candidates start as the resolved contact's three email slots, and any of them may be
        // null.
        var emails = new List<string>
        {
            resolution.Contact.Email1Address,
            resolution.Contact.Email2Address,
            resolution.Contact.Email3Address
        };
        
        // The ex-prefixed copy is added only when the mailbox has an address and its RoutingType
        // equals the resolved string.
        if (resolution.Mailbox != null
            && resolution.Mailbox.EmailAddress != null
            && StringResolver.GetString(1588474485).Equals(resolution.Mailbox.RoutingType))
        {
            // A dirty trick, but adding the routing header to ex add mailboxes gives precendence
            // when the list is sorted.
            emails.Insert(0, $"ex:{resolution.Mailbox.EmailAddress}");
        }

        var extendedProperties = GetExtendedProperty(resolution.Contact);
        if (extendedProperties != null)
        {
            Logger.Debug("URI (Exchange WS Export Handling ExtendedProperties for) {0}", email);
            // Extended property values go ahead of everything else, so the final order is extended
            // values, then the ex entry if present, then Email1 to Email3.
            emails.InsertRange(0, extendedProperties);
        }

        // The list may contain nulls and duplicates; nothing is filtered here.
        return emails;
    }

    private static string GetExampleEmailAddress(PrimaryContactType primaryContactType, 
        string[] emailAddresses)
    {
        // Microsoft365Contact looks for "ex:" entries and every other type looks for "smtp:";
        // prefixLength must stay equal to the prefix length, 3 and 5, because it both builds the
        // sort key and strips the prefix.
        var prefix = primaryContactType == PrimaryContactType.Microsoft365Contact ? "ex:" : "smtp:";
        var prefixLength = primaryContactType == PrimaryContactType.Microsoft365Contact ? 3 : 5;
        // Sorts by the first prefixLength characters using ordinal comparison, so "SMTP:b@x" comes
        // before "smtp:a@x" because 'S' (0x53) is below 's' (0x73); null entries sort first, and
        // strings shorter than the prefix use their whole value as the key. OrderBy is stable, so
        // equal keys keep their input order.
        foreach (var ea in emailAddresses.OrderBy(v => v == null || v.Length < prefixLength ? v : v.Substring(0, prefixLength), StringComparer.Ordinal))
        {
            // A case-sensitive match is tried first and a case-insensitive one second, but both
            // run on the same entry before the loop moves on, so the first entry in sort order
            // that matches either way wins; "Smtp:c@x" returns "c@x".
            var result = !string.IsNullOrEmpty(ea) && ea.StartsWith(prefix) ? ea.Substring(prefixLength) : null;
            if (result == null)
            {
                result = !string.IsNullOrEmpty(ea) && ea.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? ea.Substring(prefixLength) : null;
            }

            if (result != null)
            {
                Logger.Debug("URI (Exchange WS Export Found {0} Email Address)", result);
                return result;
            }
        }

        // Null means no entry carried the wanted prefix in any letter case.
        return null;
    }

    /// <summary>
    /// Converts an InternalContact to an Exchange contact import message.
    /// </summary>
    /// <param name="configuration"> The configuration. </param>
    /// <param name="internalContact"> The internal contact. </param>
    /// <returns> A ContactImportMessage. </returns>
    public static ContactImportMessage ConvertToExchangeContact(Configuration configuration, InternalContact internalContact)
    {
        Logger.Debug(StringResolver.GetString(1588523700));

        // The message id is the InternalContact's Id with zero attachments, and its Contact starts
        // empty, so only the fields set below reach Exchange.
        ContactImportMessage message = new ContactImportMessage(internalContact.Id, 0);
        message.SetContact(new Contact());
        Contact contact = message.GetContact();

        CompleteName completeName = new CompleteName();

        // When both forename and surname are missing, they are derived from DisplayName through
        // NameHelper and written back into the passed InternalContact, so this conversion changes
        // the caller's object.
        if (string.IsNullOrEmpty(internalContact.ForeName) && string.IsNullOrEmpty(internalContact.SurName) && !string.IsNullOrEmpty(internalContact.DisplayName))
        {
            NameParts nameParts = NameHelper.GetNameParts(internalContact.DisplayName, false);
            // An empty parse result leaves both names unset rather than overwriting them with
            // empty values.
            if (!nameParts.IsEmpty)
            {
                internalContact.ForeName = nameParts.Forename;
                internalContact.SurName = nameParts.Surname;
            }
        }

        // Each name part goes both to the flat Contact property and to the CompleteName built
        // alongside; Prefix has no flat counterpart and reaches only CompleteName.Title.
        if (!string.IsNullOrEmpty(internalContact.ForeName))
        {
            contact.GivenName = internalContact.ForeName;
            completeName.FirstName = internalContact.ForeName;
        }
        if (!string.IsNullOrEmpty(internalContact.SurName))
        {
            contact.Surname = internalContact.SurName;
            completeName.LastName = internalContact.SurName;
        }
        if (!string.IsNullOrEmpty(internalContact.MiddleName))
        {
            contact.MiddleName = internalContact.MiddleName;
            completeName.MiddleName = internalContact.MiddleName;
        }
        if (!string.IsNullOrEmpty(internalContact.Postfix))
        {
            contact.Generation = internalContact.Postfix;
            completeName.Suffix = internalContact.Postfix;
        }
        if (!string.IsNullOrEmpty(internalContact.Nickname))
        {
            contact.Nickname = internalContact.Nickname;
            completeName.Nickname = internalContact.Nickname;
        }
        if (!string.IsNullOrEmpty(internalContact.Prefix))
        {
            completeName.Title = internalContact.Prefix;
        }

        // DisplayName also seeds FileAs with the LastCommaFirst mapping; an explicit FileAs then
        // replaces both, casting the stored integer back to FileAsMapping, which
        // CreateContactFromContact produced with Convert.ToInt32.
        if (!string.IsNullOrEmpty(internalContact.DisplayName))
        {
            contact.DisplayName = internalContact.DisplayName;
            contact.FileAs = internalContact.DisplayName;
            completeName.FullName = internalContact.DisplayName;
            contact.FileAsMapping = FileAsMapping.LastCommaFirst;
        }
        if (!string.IsNullOrEmpty(internalContact.FileAs))
        {
            contact.FileAs = internalContact.FileAs;
            contact.FileAsMapping = (FileAsMapping)internalContact.FileAsMapping;
        }

        // CompleteName is assigned even when no name part was set, leaving an empty CompleteName
        // on the contact.
        contact.CompleteName = completeName;

        // Only one body is written: HtmlComments when present, otherwise Comments as plain text,
        // and none when both are empty.
        if (!string.IsNullOrEmpty(internalContact.HtmlComments))
        {
            contact.Body = new Body(internalContact.HtmlComments, BodyType.Html);
        }
        else if (!string.IsNullOrEmpty(internalContact.Comments))
        {
            contact.Body = new Body(internalContact.Comments, BodyType.Text);
        }

        if (!string.IsNullOrEmpty(internalContact.Profession))
        {
            contact.Profession = internalContact.Profession;
        }
        // EpochTime marks an unset date on this side, whereas CreateContactFromContact treats
        // DateTime.MinValue as unset.
        if (internalContact.RawBirthday != DateTimeUtility.EpochTime)
        {
            contact.Birthday = internalContact.RawBirthday;
        }

        // When all five work address components are empty, BusinessAddressStreet receives a
        // resolved string; otherwise all five are copied together, including any that are empty.
        if (string.IsNullOrEmpty(internalContact.WorkAddressStreet) && string.IsNullOrEmpty(internalContact.WorkAddressCity)
            && string.IsNullOrEmpty(internalContact.WorkAddressState) && string.IsNullOrEmpty(internalContact.WorkAddressCountry)
            && string.IsNullOrEmpty(internalContact.WorkAddressPostCode))
        {
            contact.BusinessAddressStreet = StringResolver.GetString(1588523901);
        }
        else
        {
            contact.BusinessAddressStreet = internalContact.WorkAddressStreet;
            contact.BusinessAddressCity = internalContact.WorkAddressCity;
            contact.BusinessAddressState = internalContact.WorkAddressState;
            contact.BusinessAddressCountry = internalContact.WorkAddressCountry;
            contact.BusinessAddressPostalCode = internalContact.WorkAddressPostCode;
        }

        if (!string.IsNullOrEmpty(internalContact.OtherAddress))
        {
            contact.OtherAddress = internalContact.OtherAddress;
        }
        if (!string.IsNullOrEmpty(internalContact.OtherAddressStreet))
        {
            contact.OtherAddressStreet = internalContact.OtherAddressStreet;
        }
        if (!string.IsNullOrEmpty(internalContact.OtherAddressCity))
        {
            contact.OtherAddressCity = internalContact.OtherAddressCity;
        }
        if (!string.IsNullOrEmpty(internalContact.OtherAddressState))
        {
            contact.OtherAddressState = internalContact.OtherAddressState;
        }
        if (!string.IsNullOrEmpty(internalContact.OtherAddressCountry))
        {
            contact.OtherAddressCountry = internalContact.OtherAddressCountry;
        }
        if (!string.IsNullOrEmpty(internalContact.OtherAddressPostCode))
        {
            contact.OtherAddressPostalCode = internalContact.OtherAddressPostCode;
        }

        if (!string.IsNullOrEmpty(internalContact.HomeAddress))
        {
            contact.HomeAddress = internalContact.HomeAddress;
        }
        if (!string.IsNullOrEmpty(internalContact.HomeAddressStreet))
        {
            contact.HomeAddressStreet = internalContact.HomeAddressStreet;
        }
        if (!string.IsNullOrEmpty(internalContact.HomeAddressCity))
        {
            contact.HomeAddressCity = internalContact.HomeAddressCity;
        }
        if (!string.IsNullOrEmpty(internalContact.HomeAddressState))
        {
            contact.HomeAddressState = internalContact.HomeAddressState;
        }
        if (!string.IsNullOrEmpty(internalContact.HomeAddressCountry))
        {
            contact.HomeAddressCountry = internalContact.HomeAddressCountry;
        }
        if (!string.IsNullOrEmpty(internalContact.HomeAddressPostCode))
        {
            contact.HomeAddressPostalCode = internalContact.HomeAddressPostCode;
        }

        // The anniversary uses the same EpochTime sentinel as the birthday.
        if (internalContact.Anniversary != DateTimeUtility.EpochTime)
        {
            contact.WeddingAnniversary = internalContact.Anniversary;
        }

        if (!string.IsNullOrEmpty(internalContact.Spouse))
        {
            contact.SpouseName = internalContact.Spouse;
        }
        if (!string.IsNullOrEmpty(internalContact.Assistant))
        {
            contact.AssistantName = internalContact.Assistant;
        }
        if (!string.IsNullOrEmpty(internalContact.Title))
        {
            contact.JobTitle = internalContact.Title;
        }
        if (!string.IsNullOrEmpty(internalContact.Department))
        {
            contact.Department = internalContact.Department;
        }
        if (!string.IsNullOrEmpty(internalContact.Manager))
        {
            contact.Manager = internalContact.Manager;
        }
        if (!string.IsNullOrEmpty(internalContact.Location))
        {
            contact.OfficeLocation = internalContact.Location;
        }
        if (!string.IsNullOrEmpty(internalContact.Organisation))
        {
            contact.CompanyName = internalContact.Organisation;
        }

        // Phone numbers map back by role, the reverse of the export mapping, each only when
        // non-empty.
        if (!string.IsNullOrEmpty(internalContact.OfficePhoneNumber))
        {
            contact.BusinessPhone = internalContact.OfficePhoneNumber;
        }
        if (!string.IsNullOrEmpty(internalContact.OfficePhoneNumber2))
        {
            contact.BusinessPhone2 = internalContact.OfficePhoneNumber2;
        }
        if (!string.IsNullOrEmpty(internalContact.FaxNumber))
        {
            contact.BusinessFax = internalContact.FaxNumber;
        }

        if (!string.IsNullOrEmpty(internalContact.HomePhoneNumber))
        {
            contact.HomePhone = internalContact.HomePhoneNumber;
        }
        if (!string.IsNullOrEmpty(internalContact.HomePhoneNumber2))
        {
            contact.HomePhone2 = internalContact.HomePhoneNumber2;
        }
        if (!string.IsNullOrEmpty(internalContact.HomeFaxNumber))
        {
            contact.HomeFax = internalContact.HomeFaxNumber;
        }

        if (!string.IsNullOrEmpty(internalContact.MobilePhoneNumber))
        {
            contact.MobilePhone = internalContact.MobilePhoneNumber;
        }
        if (!string.IsNullOrEmpty(internalContact.PagerNumber))
        {
            contact.Pager = internalContact.PagerNumber;
        }

        if (!string.IsNullOrEmpty(internalContact.OtherPhoneNumber))
        {
            contact.OtherPhone = internalContact.OtherPhoneNumber;
        }
        if (!string.IsNullOrEmpty(internalContact.AssistantPhoneNumber))
        {
            contact.AssistantPhone = internalContact.AssistantPhoneNumber;
        }
        if (!string.IsNullOrEmpty(internalContact.CarPhoneNumber))
        {
            contact.CarPhone = internalContact.CarPhoneNumber;
        }
        if (!string.IsNullOrEmpty(internalContact.CallbackPhoneNumber))
        {
            contact.CallbackPhone = internalContact.CallbackPhoneNumber;
        }
        if (!string.IsNullOrEmpty(internalContact.CompanyPhoneNumber))
        {
            contact.CompanyPhone = internalContact.CompanyPhoneNumber;
        }

        if (!string.IsNullOrEmpty(internalContact.WorkWebSite))
        {
            contact.BusinessHomePage = internalContact.WorkWebSite;
        }

        // The list index, not the count of usable entries, picks the slot: an empty entry at index
        // 0 leaves InstantMessengerAddress1 unset, and entries past index 2 are ignored.
        for (int i = 0; i < internalContact.ImAddresses.Count; i++)
        {
            string imAddress = internalContact.ImAddresses[i];
            if (!string.IsNullOrEmpty(imAddress))
            {
                string[] parts = imAddress.Split(':');
                if (parts.Length != 0 && !string.IsNullOrEmpty(parts[0]))
                {
                    // Only the text before the first colon is used, lowercased and then passed
                    // through the configured domain replacement, which may rewrite it in place
                    // through the ref argument.
                    string address = parts[0].ToLowerInvariant();
                    DomainReplacer.ReplaceDomainAddreses(ref address, DomainReplacementType.EmailAddress, configuration, null);

                    if (i == 0)
                    {
                        contact.InstantMessengerAddress1 = address;
                    }
                    else if (i == 1)
                    {
                        contact.InstantMessengerAddress2 = address;
                    }
                    else if (i == 2)
                    {
                        contact.InstantMessengerAddress3 = address;
                    }
                }
            }
        }

        for (int i = 0; i < internalContact.EmailAddresses.Count; i++)
        {
            string emailEntry = internalContact.EmailAddresses[i];
            if (!string.IsNullOrEmpty(emailEntry))
            {
                string[] parts = emailEntry.Split(':');
                if (parts.Length >= 2 && !string.IsNullOrEmpty(parts[0]))
                {
                    string address = parts[0].ToLowerInvariant();
                    DomainReplacer.ReplaceDomainAddreses(ref address, DomainReplacementType.EmailAddress, configuration, null);

                    if (i == 0)
                    {
                        contact.Email1Address = address;
                        contact.Email1DisplayName = address;
                        // Only slot 1 also sets the display name to the address and the type to a
                        // resolved string; every slot gets a DisplayAs built from a resolved
                        // format with the contact's display name and the address, so DisplayName
                        // has to be set before this loop.
                        contact.Email1Type = StringResolver.GetString(1588474485);
                        contact.Email1DisplayAs = string.Format(StringResolver.GetString(1588523858), contact.DisplayName, address);
                    }
                    else if (i == 1)
                    {
                        contact.Email2Address = address;
                        contact.Email2DisplayAs = string.Format(StringResolver.GetString(1588523858), contact.DisplayName, address);
                    }
                    else if (i == 2)
                    {
                        contact.Email3Address = address;
                        contact.Email3DisplayAs = string.Format(StringResolver.GetString(1588523858), contact.DisplayName, address);
                    }
                }
            }
        }

        // Tags the contact with a named extended property whose name is a resolved string and
        // whose value is StringUtil.GetTagOrMd5 applied to the metadata id.
        contact.ExtendedProperties.Add(new ExtendedProperty(
            new PropertyName(StringResolver.GetString(1588523842)),
            StringUtil.GetTagOrMd5(internalContact.GetMetadataId())));

        // The returned message holds the same Contact instance that was filled above, reachable
        // through GetContact.
        return message;
    }
}
