/*
 * Turns Notes address-book documents and plain address values into contact and group objects, and
 * formats link strings for a document. CreateContactFromDocument copies name, address, date, phone
 * and job items one by one, skipping empty values so the contact's own defaults remain. Up to four
 * address items go through AddEmailFromAddressString, which lowercases addresses, resolves Notes
 * names to email addresses and drops duplicates. That helper shares a first-address flag and a
 * list of seen addresses with its caller by reference, so the order of calls decides which address
 * is flagged first. CreateGroup only names the group and hands its member addresses back to the
 * caller.
 */
using Domino;
using NLog;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using System;
using System.Collections.Generic;
using System.Globalization;

internal sealed class ContactMapper
{
    private static Logger _logger = LogManager.GetLogger("DocUtil");

    /// <summary>
    /// Fills the link format with the document's universal id and the server name; any exception,
    /// including one from reading the id, yields null instead.
    /// </summary>
    public static string FormatItemLink(NotesDocument doc, string serverName)
    {
        try
        {
            return string.Format(Const.NOTES_DOC_LINK_FORMAT, doc.UniversalID, serverName);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Same as FormatItemLink, but uses the view link format.
    /// </summary>
    public static string FormatItemRef(NotesDocument doc, string serverName)
    {
        try
        {
            return string.Format(Const.NOTES_VIEW_LINK_FORMAT, doc.UniversalID, serverName);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Extracts a <see cref="InternalGroup"/> instance from the supplied Notes document.
    /// </summary>
    /// <param name="session"><see cref="NotesSession"/> instance in use.</param>
    /// <param name="doc">Lotus Notes document to process.</param>
    /// <param name="id">Id for the group to be created.</param>
    /// <param name="altEmail">Alternative email address as defined by AlternateEmailLotusField in config.</param>
    /// <param name="emails">Output list of extracted email addresses.</param>
    /// <returns>New instance of a <see cref="InternalGroup"/> class.</returns>
    public static InternalGroup CreateGroup(Configuration config, NotesSession session, NotesDocument doc, string id, string altEmail, ref List<string> emails)
    {
        // Groups are placed in the shared address book under the id the caller supplies.
        InternalGroup group = new InternalGroup(config, altEmail);

        group.Id = id;
        group.AddressBook = AddressBookTypes.SHARED;

        // An empty or missing list name falls back to the default unnamed group name.
        string name = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_LISTNAME);
        if(!string.IsNullOrEmpty(name))
            group.Name = name;
        else
            group.Name = ICalendarConstants.DEFAULT_UNNAMED_GROUP_NAME;

        // The ref list is replaced, not appended to, with the document's address values; the
        // members go back to the caller and are not stored on the group.
        emails = NotesItemReader.GetItemTextList(doc, ContactConstants.ITEM_ADDRESSES);

        return group;
    }
    
    /// <summary>
    /// Builds a <see cref="InternalContact"/> instance from an email address.
    /// </summary>
    /// <param name="session"><see cref="NotesSession"/> instance in use. Required to convert notes name strings to other formats.</param>
    /// <param name="id">Unique id representing the contact.</param>
    /// <param name="altEmail">Alternative email address as defined by AlternateEmailLotusField in config.</param>
    /// <returns><see cref="InternalContact"/> instance representing the email address.</returns>
    public static InternalContact CreateContactFromValues(Configuration config, NotesSession session, string id, string primarySmtpAddress, string displayName, string altEmail)
    {
        InternalContact contact = new InternalContact(config, altEmail);
        contact.Id = id;
        contact.AddressBook = AddressBookTypes.SHARED;
        
        InternalContact c = contact;
        // The address passes through the same checks as document addresses, so a value that is
        // neither an email address nor resolvable to one leaves the contact with no email.
        bool fsmo = true;
        List<string> uniqueEmails = new List<string>();

        ContactMapper.AddEmailFromAddressString(config, session, primarySmtpAddress, c, ref fsmo, ref uniqueEmails);

        // An empty display name leaves whatever the contact already holds.
        if (!string.IsNullOrEmpty(displayName))
            contact.DisplayName = displayName;

        return contact;
    }
    
    /// <summary>
    /// Builds a <see cref="InternalContact"/> instance from a Notes contact document.
    /// </summary>
    /// <param name="session"><see cref="NotesSession"/> instance in use. Required to convert notes name strings to other formats.</param>
    /// <param name="doc">Lotus document to process.</param>
    /// <param name="id">Unique id representing contact.</param>
    /// <param name="altEmail">Alternative email address as defined by AlternateEmailLotusField in config.</param>
    /// <returns><see cref="InternalContact"/> instance representing the notes contact document.</returns>
    public static InternalContact CreateContactFromDocument(Configuration config, NotesSession session, NotesDocument doc, string id, string altEmail)
    {
        InternalContact contact = new InternalContact(config, altEmail);
        contact.Id = id;
        contact.AddressBook = AddressBookTypes.SHARED;
        
        // All document items are read for logging only when trace logging is on.
        if (_logger.IsTraceEnabled)
            NotesItemReader.ReadDocumentItems(config, doc, EmailConstants.ITEM_MESSAGEID);

        // s is reused for many items; each read overwrites it, so its value is only good until the
        // next read.
        string s;

        // Empty items are skipped throughout, so the contact keeps its own values instead of blank
        // strings.
        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_FIRSTNAME);
        if (!string.IsNullOrEmpty(s))
            contact.Prefix = s;

        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_FORENAME);
        if (!string.IsNullOrEmpty(s))
            contact.ForeName = s;
        
        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_MIDDLEINITIAL);
        if (!string.IsNullOrEmpty(s))
            contact.MiddleName = s;

        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_LASTNAME);
        if (!string.IsNullOrEmpty(s))
            contact.SurName = s;

        // The job title item is read here into Postfix, and again further down into Title.
        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_JOBTITLE);
        if (!string.IsNullOrEmpty(s))
            contact.Postfix = s;

        InternalContact c = contact;
        // fsmo starts true so the first accepted address is flagged; uniqueEmails tracks what was
        // added across all four calls.
        bool fsmo = true;
        List<string> uniqueEmails = new List<string>();

        // prefer Internet Address to the mail file address...
        ContactMapper.AddEmailFromAddressString(config, session, NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_INTERNETADDRESS), c, ref fsmo, ref uniqueEmails);
        // The order of these calls fixes which address is flagged first and becomes EmailAddress;
        // an address that was already added is dropped.
        ContactMapper.AddEmailFromAddressString(config, session, NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_MAILADDRESS), c, ref fsmo, ref uniqueEmails);
        ContactMapper.AddEmailFromAddressString(config, session, NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_EMAILADDRESS2), c, ref fsmo, ref uniqueEmails);
        ContactMapper.AddEmailFromAddressString(config, session, NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_EMAILADDRESS3), c, ref fsmo, ref uniqueEmails);

        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_LOOKUPNAME);
        if(!string.IsNullOrEmpty(s))
        {
            // The lookup name is parsed as a Notes name, and its abbreviated form becomes the
            // display name.
            NotesName n = session.CreateName(s, string.Empty);
            if (n != null)
                contact.DisplayName = n.Abbreviated;
        }

        // Without a usable lookup name, the display name falls back to the contact's own
        // BuildDisplayName.
        if (string.IsNullOrEmpty(contact.DisplayName))
            contact.DisplayName = contact.BuildDisplayName();

        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_OFFICEADDRESS);
        if (!string.IsNullOrEmpty(s))
            contact.WorkAddressStreet = s;

        string officeCity = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_OFFICECITY);
        if (!string.IsNullOrEmpty(officeCity))
            contact.WorkAddressCity = officeCity;

        string officeState = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_OFFICESTATE);
        if (!string.IsNullOrEmpty(officeState))
            contact.WorkAddressState = officeState;

        string officeZip = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_OFFICEZIP);
        if (!string.IsNullOrEmpty(officeZip))
            contact.WorkAddressPostCode = officeZip;

        string officeCountry = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_OFFICECOUNTRY);
        if (!string.IsNullOrEmpty(officeCountry))
            contact.WorkAddressCountry = officeCountry;

        // s still holds the office street here, so the combined work address is built from the raw
        // values, empty ones included; a new read of s placed before this line would change the
        // result.
        contact.WorkAddress = StringUtil.ConcatLines(s, officeCity, officeState, officeZip, officeCountry);

        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_HOMEADDRESS);
        if (!string.IsNullOrEmpty(s))
            contact.HomeAddressStreet = s;

        string homeCity = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_HOMECITY);
        if (!string.IsNullOrEmpty(homeCity))
            contact.HomeAddressCity = homeCity;

        string homeState = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_HOMESTATE);
        if (!string.IsNullOrEmpty(homeState))
            contact.HomeAddressState = homeState;

        string homeZip = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_HOMEZIP);
        if (!string.IsNullOrEmpty(homeZip))
            contact.HomeAddressPostCode = homeZip;

        string homeCountry = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_HOMECOUNTRY);
        if (!string.IsNullOrEmpty(homeCountry))
            contact.HomeAddressCountry = homeCountry;

        // As with the work address, s must still hold the home street at this point.
        contact.HomeAddress = StringUtil.ConcatLines(s, homeCity, homeState, homeZip, homeCountry);

        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_OTHERADDRESS);
        if (!string.IsNullOrEmpty(s))
            contact.OtherAddressStreet = s;

        string otherCity = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_OTHERCITY);
        if (!string.IsNullOrEmpty(otherCity))
            contact.OtherAddressCity = otherCity;

        string otherState = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_OTHERSTATE);
        if (!string.IsNullOrEmpty(otherState))
            contact.OtherAddressState = otherState;

        string otherZip = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_OTHERZIP);
        if (!string.IsNullOrEmpty(otherZip))
            contact.OtherAddressPostCode = otherZip;

        string otherCountry = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_OTHERCOUNTRY);
        if (!string.IsNullOrEmpty(otherCountry))
            contact.OtherAddressCountry = otherCountry;

        // s must still hold the other-address street at this point.
        contact.OtherAddress = StringUtil.ConcatLines(s, otherCity, otherState, otherZip, otherCountry);


        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_COMMENT);
        if (!string.IsNullOrEmpty(s))
            contact.Comments = s;
        
        // It is possibe to store null into lotus calendar fields...
        // We have to handle this specially.
        System.DateTime dt = NotesItemReader.GetItemDate(doc, ContactConstants.ITEM_ORIGINATINGDATE);
        // Only a date other than DateTime.MinValue is copied. The text form of the birthday uses
        // the culture named by IPM_DATE_FORMAT.
        if (dt != DateTime.MinValue)
        {
            contact.RawBirthday = dt;
            contact.TextBirthDay = dt.ToString(Const.TEXTDATE_FORMAT, new CultureInfo(Const.IPM_DATE_FORMAT));
        }

        dt = NotesItemReader.GetItemDate(doc, ContactConstants.ITEM_ANNIVERSARY);
        if (dt != DateTime.MinValue)
            contact.Anniversary = dt;

        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_SPOUSE);
        if(!string.IsNullOrEmpty(s))
            contact.Spouse = s;

        // AssistantEmail prefers the assistant address item and falls back to the assistant item;
        // the assistant item is also copied to Assistant in either case.
        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_ASSISTANTADDRESS);
        if(!string.IsNullOrEmpty(s))
            contact.AssistantEmail = s;
        else
        {
            s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_ASSISTANT);
            if(!string.IsNullOrEmpty(s))
                contact.AssistantEmail = s;
        }

        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_ASSISTANT);
        if(!string.IsNullOrEmpty(s))
            contact.Assistant = s;

        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_JOBTITLE);
        if(!string.IsNullOrEmpty(s))
            contact.Title = s;

        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_COMPANYDEPARTMENT);
        if(!string.IsNullOrEmpty(s))
            contact.Department = s;

        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_MANAGER);
        if(!string.IsNullOrEmpty(s))
            contact.Manager = s;

        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_LOCATION);
        if(!string.IsNullOrEmpty(s))
            contact.Location = s;

        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_COMPANYNAME);
        if(!string.IsNullOrEmpty(s))
            contact.Organisation = s;

        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_WEBSITE);
        if(!string.IsNullOrEmpty(s))
            contact.WorkWebSite = s;

        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_PERSONALWWW);
        if(!string.IsNullOrEmpty(s))
            contact.PersonalWebSite = s;

        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_OFFICEPHONENUMBER);
        if(!string.IsNullOrEmpty(s))
            contact.OfficePhoneNumber = s;
        
        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_HOMEPHONENUMBER);
        if(!string.IsNullOrEmpty(s))
            contact.HomePhoneNumber = s;

        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_CELLPHONENUMBER);
        if(!string.IsNullOrEmpty(s))
            contact.MobilePhoneNumber = s;

        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_FAXNUMBER);
        if(!string.IsNullOrEmpty(s))
            contact.FaxNumber = s;

        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_HOMEFAX);
        if(!string.IsNullOrEmpty(s))
            contact.HomeFaxNumber = s;

        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_PAGER);
        if(!string.IsNullOrEmpty(s))
            contact.PagerNumber = s;

        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_OTHERPHONE);
        if(!string.IsNullOrEmpty(s))
            contact.OtherPhoneNumber = s;

        s = NotesItemReader.GetFirstItemText(doc, ContactConstants.ITEM_IMADDRESS);
        // The IM address is stored with the unknown protocol name, because the document item
        // carries no protocol.
        if(!string.IsNullOrEmpty(s))
            contact.ImAddresses.Add(string.Format(ContactConstants.IM_ADDRESS_FORMAT, s, ICalendarConstants.UNKNOWN_IM_PROTOCOL_NAME));

        return contact;
    }

    /// <summary>
    /// Adds one address to the contact unless it is empty, cannot be resolved to a valid email, or
    /// was already added; when it is added, it changes the shared flag and the seen list.
    /// </summary>
    private static void AddEmailFromAddressString(Configuration config, NotesSession session, string emailString, InternalContact contact, ref bool fsmo, ref List<string> uniqueEmails)
    {
        if (string.IsNullOrEmpty(emailString))
            return;

        // Lowercasing first makes the duplicate check ignore case for addresses that are already
        // valid.
        emailString = emailString.ToLowerInvariant();

        if (!StringUtil.IsValidEmail(emailString))
        {
            // A value that is not a valid email is treated as a Notes name and resolved using the
            // contact resolution setting. The result replaces it only if it is itself a valid
            // email, and it is used without lowercasing.
            NameValueStringPair nv = NotesMailExporter2.ResolveNotesName(config, session, emailString, config.NotesNameResolutionContacts);
            
            // if we got a valid email then .. override the dn with the name lookup value
            if (!StringUtil.IsValidEmail(nv.Value))
                return;
            
            emailString = nv.Value;
        }
        
        if (!uniqueEmails.Contains(emailString))
        {
            // The stored entry appends the separator and the flag's text, so it ends in True for
            // the first address and False for each later one.
            contact.AddEmailAddress(emailString + Const.EMAIL_RANK_SEPERATOR + fsmo.ToString(), fsmo);
            fsmo = false; // only the first address is documented to be FSMO.
            uniqueEmails.Add(emailString);

            if(string.IsNullOrEmpty(contact.EmailAddress))
                contact.EmailAddress = emailString; // set to first value found to ensure we have one...
        }
    }
}
