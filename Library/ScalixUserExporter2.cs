/*
 * Turns one address-book item into the migration's internal contact or group records.
 * InitializeMessageType runs first: it calls ParseExportInfo, picks Contact, DistributionList or
 * Unknown from folderUri, and builds the matching Contact or Group object keyed by itemIdentifier.
 * ExportContacts or ExportGroups then download the item's XML, retrying failed downloads, and fill
 * that object element by element. Group members come from two lists. Entries flagged by the GAL
 * element become member ids built from itemIdentifier. Nested distribution-list entries are
 * resolved by address to existing contacts or, when configured, to newly created ones.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Scalix;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using NLog;

internal sealed class ScalixUserExporter2 : ScalixMessageExporter
{
    private static readonly NLog.Logger log = NLog.LogManager.GetLogger(Resources.log);

    /// <summary>
    /// The publicFolder argument is stored in responseXml. user.ImportName serves both as the base
    /// identity and as _userId, and the records created by this class are keyed to that name.
    /// </summary>
    public ScalixUserExporter2(Configuration configuration, string publicFolder, UserConfiguration user, WebRequestHelper webRequestHelper)
        : base(configuration, webRequestHelper, user.ImportName)
    {
        responseXml = publicFolder;
        _user = user;
        _userId = user.ImportName;
    }

    /// <summary>
    /// Must run before ExportContacts or ExportGroups, and the export called must match
    /// MessageType, because Contact is created only in the Contact branch and Group only in the
    /// DistributionList branch. ParseExportInfo is called first because folderUri and
    /// itemIdentifier are read right after it. For Unknown, neither object is created and
    /// _messageId is left as it was, but the default address book is still saved.
    /// </summary>
    public void InitializeMessageType()
    {
        ParseExportInfo();

        if (folderUri.Equals(Resources.Contact))
        {
            MessageType = MessageType.Contact;
            Contact = new InternalContact(_configuration, _userId);
            Contact.Id = itemIdentifier;
            Contact.UserId = _userId;
            _messageId = itemIdentifier;
        }
        else if (folderUri.Equals(Resources.DistributionList))
        {
            MessageType = MessageType.DistributionList;
            Group = new InternalGroup(_configuration, _userId);
            Group.Id = itemIdentifier;
            Group.UserId = _userId;
            _messageId = itemIdentifier;
        }
        else
        {
            MessageType = MessageType.Unknown;
        }

        SaveAddressBook(_configuration, _userId, Resources.DefaultCn);
    }

    public bool ExportContacts()
    {
        return ExportContacts(0);
    }

    /// <summary>
    /// retry counts earlier failed downloads. A failure with retry 0 through 4 logs a warning and
    /// recurses with retry + 1, so the download is tried six times, and the sixth failure (retry 5)
    /// is rethrown. Only download errors are retried: an empty response, or an error while filling
    /// Contact, throws at once.
    /// </summary>
    public bool ExportContacts(int retry)
    {
        log.Debug(Resources.ExportContact_MessageId, _messageId);

        string xml = null;

        try
        {
            xml = DownloadItem(Resources.XcInfo);
        }
        catch (Exception ex)
        {
            if (retry > 4)
            {
                log.Warn(Resources.ExportContact_Get_XML_Failed, _messageId, ex.Message);
                throw;
            }

            log.Warn(Resources.ExportContact_Get_XML_Failed_Retrying, _messageId, ex.Message);
            return ExportContacts(retry + 1);
        }

        // A download that succeeds but returns null or empty text is not retried. It becomes a
        // ScalixExporterException with the message id appended.
        if (string.IsNullOrEmpty(xml))
        {
            throw new ScalixExporterException(Resources.ExportContact_Invalid_XML + _messageId);
        }

        try
        {
            ExportContactFromXml(xml);
        }
        catch (Exception ex)
        {
            log.Warn(Resources.ExportContact_Get_XML_Failed, _messageId, ex.Message);
            throw;
        }

        return true;
    }

    public bool ExportGroups()
    {
        return ExportGroups(0);
    }

    /// <summary>
    /// Uses the same scheme as ExportContacts(int): up to six downloads, after which the last
    /// exception is rethrown. The download warnings reuse the contact message resources, while
    /// parse failures use the group ones.
    /// </summary>
    public bool ExportGroups(int retry)
    {
        log.Debug(Resources.ExportGroup_MessageId, _messageId);

        string xml = null;

        try
        {
            xml = DownloadItem(Resources.XcInfo);
        }
        catch (Exception ex)
        {
            if (retry > 4)
            {
                log.Warn(Resources.ExportContact_Get_XML_Failed, _messageId, ex.Message);
                throw;
            }

            log.Warn(Resources.ExportContact_Get_XML_Failed_Retrying, _messageId, ex.Message);
            return ExportGroups(retry + 1);
        }

        if (string.IsNullOrEmpty(xml))
        {
            throw new ScalixExporterException(Resources.ExportGroup_Invalid_XML + _messageId);
        }

        try
        {
            ExportGroupFromXml(xml);
        }
        catch (Exception ex)
        {
            log.Warn(Resources.ExportGroup_Get_XML_Failed, _messageId, ex.Message);
            throw;
        }

        return true;
    }

    /// <summary>
    /// Group must already exist from InitializeMessageType. The display name is required and is
    /// checked before any member is saved, so an unnamed list saves nothing. Nested
    /// distribution-list entries are handled before ordinary members. Each section is skipped with
    /// a warning when its container element is missing or empty.
    /// </summary>
    private void ExportGroupFromXml(string xml)
    {
        Group.Name = StringUtil.GetElementValue(xml, Resources.DisplayName);
        Group.AddressBook = Resources.DefaultCn;

        if (string.IsNullOrEmpty(Group.Name))
        {
            throw new ScalixExporterException(Resources.ExportGroupFromXml_No_Name);
        }

        log.Debug(Resources.ExportGroupFromXml_Group_Name, Group.Name);

        if (string.IsNullOrEmpty(StringUtil.GetElementXml(xml, Resources.DistributionListMember)))
        {
            log.Warn(Resources.ExportGroupFromXml_Nested, _messageId);
        }
        else
        {
            var distributionLists = StringUtil.GetElementXmlMultiple(xml, Resources.DistributionListMemberItem);
            ExportNestedDistributionLists(distributionLists);
        }

        // With no Member section the method returns here, after any nested entries have already
        // been saved.
        if (string.IsNullOrEmpty(StringUtil.GetElementXml(xml, Resources.Member)))
        {
            log.Warn(Resources.ExportGroupFromXml_Standard, _messageId);
            return;
        }

        var members = StringUtil.GetElementXmlMultiple(xml, Resources.MemberItem);
        ExportMembers(members);
    }

    /// <summary>
    /// Each entry whose GetXcKey result is non-empty is saved as a member of Group, with IsGroup
    /// true and the built key as MemberId. Entries without a key are skipped with a debug message,
    /// and a null list only logs.
    /// </summary>
    private void ExportMembers(List<string> xml)
    {
        if (xml != null)
        {
            log.Debug(Resources.ExportMembers_Start, xml.Count);

            foreach (var element in xml)
            {
                var xcKey = GetXcKey(element);

                if (string.IsNullOrEmpty(xcKey))
                {
                    log.Debug(Resources.ExportMembers_No_XCKey);
                    continue;
                }

                log.Debug(Resources.ExportMembers_XCKey, xcKey);

                var groupMember = new InternalGroupMember(_configuration, _user.ImportName)
                {
                    UserId = _user.ImportName,
                    GroupId = Group.Id,
                    GroupName = Group.Name,
                    IsGroup = true,
                    MemberId = xcKey
                };

                if (groupMember.MemberId != null)
                {
                    groupMember.Save();
                }
                else
                {
                    log.Warn(Resources.ExportMembers_ADContactSkip);
                }
            }
        }
        else
        {
            log.Debug(Resources.ExportMembers_No_Members);
        }
    }

    /// <summary>
    /// For each nested entry, ProcessExportDistributionLists supplies an address and
    /// ProcessExportMembers maps that address to a contact id, which may mean finding or creating a
    /// contact. The member is saved with IsGroup false only when an id comes back. Entries with no
    /// address or no resolvable id are skipped.
    /// </summary>
    private void ExportNestedDistributionLists(List<string> xml)
    {
        if (xml != null)
        {
            log.Debug(Resources.ExportDistributionLists_Start, xml.Count);

            foreach (var element in xml)
            {
                var xcKey = ProcessExportDistributionLists(element);

                if (string.IsNullOrEmpty(xcKey))
                {
                    log.Debug(Resources.ExportDistributionLists_No_XCKey);
                    continue;
                }

                log.Debug(Resources.ExportDistributionLists_XCKey, xcKey);

                var groupMember = new InternalGroupMember(_configuration, _user.ImportName)
                {
                    UserId = _user.ImportName,
                    GroupId = Group.Id,
                    GroupName = Group.Name,
                    IsGroup = false,
                    MemberId = ProcessExportMembers(xcKey, element)
                };

                if (groupMember.MemberId != null)
                {
                    groupMember.Save();
                }
                else
                {
                    log.Warn(Resources.ExportMembers_ADContactSkip);
                }
            }
        }
        else
        {
            log.Debug(Resources.ExportMembers_No_Members);
        }
    }

    private string GetDisplayName(string xml)
    {
        return StringUtil.GetElementValue(xml, Resources.MemberDisplayName);
    }

    /// <summary>
    /// Returns a key only for entries whose GAL element equals Resources.True and that carry a
    /// non-empty XCKey value. The key replaces everything after the last '/' of itemIdentifier: for
    /// "a/b/c" and XCKey "k" it returns "a/b/k". With no '/', LastIndexOf gives -1, the prefix is
    /// empty and just "k" is returned.
    /// </summary>
    private string GetXcKey(string xml)
    {
        log.Debug(Resources.GetXcKey_Entry);

        string gal = StringUtil.GetElementValue(xml, Resources.GAL);
        if (gal != null && gal.Equals(Resources.True))
        {
            string xcKeyElement = StringUtil.GetElementValue(xml, Resources.XCKey);
            if (!string.IsNullOrEmpty(xcKeyElement))
            {
                return itemIdentifier.Substring(0, itemIdentifier.LastIndexOf('/') + 1) + xcKeyElement;
            }
        }

        return null;
    }

    /// <summary>
    /// Takes an address from a nested entry according to its ChildType. A missing type, or the
    /// address type, reads the Display element's text. The array-element type reads the Smtp
    /// attribute of the Display element. Any other type, or an empty result, yields null.
    /// </summary>
    private string ProcessExportDistributionLists(string xml)
    {
        log.Debug(Resources.ProcessExportDistributionList_Entry);

        var type = StringUtil.GetElementValue(xml, Resources.ChildType);
        log.Debug(Resources.ProcessExportDistributionList_Child, type);

        string smtp = null;
        if (type == null || type.Equals(Resources.SXSDK_address))
        {
            smtp = StringUtil.GetElementValue(xml, Resources.Display);
        }
        else if (type.Equals(Resources.SXSDK_array_element))
        {
            var display = StringUtil.GetElementXml(xml, Resources.Display);

            if (string.IsNullOrEmpty(display))
            {
                return null;
            }

            using (var reader = StringUtil.GetReader(display))
            {
                // Read moves onto the first node of the Display fragment, so GetAttribute reads
                // that element's attributes.
                reader.Read();
                smtp = reader.GetAttribute(Resources.Smtp);
            }
        }

        return string.IsNullOrEmpty(smtp) ? null : smtp;
    }

    /// <summary>
    /// Here xml is the address returned by ProcessExportDistributionLists, not XML, and element is
    /// the whole entry. The address is lowercased with the invariant culture and trimmed before the
    /// lookup. An existing contact id wins. Failing that, a new contact is created only when
    /// ScalixExportAllGroupMembers is set; otherwise null is returned.
    /// </summary>
    private string ProcessExportMembers(string xml, string element)
    {
        log.Debug(Resources.ProcessExportMembers_Start);

        var fullXml = new InternalContact(_configuration, _user.ImportName).LocateFromEmailAddress(_user.ImportName, xml.ToLower(CultureInfo.InvariantCulture).Trim());

        if (fullXml != null)
        {
            log.Debug(Resources.ProcessExportMembers_Located, xml);
            return fullXml;
        }
        else if (_configuration.ScalixExportAllGroupMembers)
        {
            log.Debug(Resources.ProcessExportMembers_Create, xml);
            // Statistics are fetched before NewContact so the success counter can be raised once
            // the export result is saved. A failed creation returns null and leaves the counter
            // unchanged.
            var stats = _statisticsManager.GetUserStatistics(_configuration, _user.ImportName);
            var newId = NewContact(element);
            if (string.IsNullOrEmpty(newId))
            {
                log.Warn(Resources.ProcessExportMembers_NewFailed);
                return null;
            }

            // The new contact is recorded as a Contact export result under its generated id before
            // the counter is raised.
            var changeResult = new ItemResultExport(_configuration, _user.ImportName)
            {
                Id = newId,
                UserId = _user.ImportName,
                DetailedType = MessageType.Contact.ToString()
            };
            changeResult.Save(true);

            // ReSharper disable once InconsistentlySynchronizedField
            stats.ContactExportSuccess++;

            return newId;
        }

        return null;
    }

    /// <summary>
    /// Builds a minimal contact from a nested entry. The variable named xcKey actually holds the
    /// MemberDisplayName value, which becomes the display name. When the entry yields an address,
    /// one email is added: the lowercased address plus the NewContact_SMTP_Address suffix, flagged
    /// true. The id is a fresh Guid joined to the import name, so each call makes a distinct
    /// contact. Any exception is logged and turned into null, which the caller treats as a failed
    /// creation.
    /// </summary>
    private string NewContact(string element)
    {
        try
        {
            var xcKey = GetDisplayName(element);
            var cn = ProcessExportDistributionLists(element);

            log.Debug(Resources.NewContact_Elements, xcKey ?? Resources.NullUpper, cn ?? Resources.NullUpper);

            var contact = new InternalContact(_configuration, _user.ImportName)
            {
                UserId = _user.ImportName,
                AddressBook = Resources.DefaultCn,
                Id = Guid.NewGuid() + Resources.NewSeparator + _user.ImportName
            };

            log.Debug(Resources.NewContact_New_Id, contact.Id);

            contact.DisplayName = xcKey;

            if (cn != null)
            {
                contact.AddEmailAddress(cn.ToLowerInvariant() + Resources.NewContact_SMTP_Address, true);
            }

            contact.Save();

            return contact.Id;
        }
        catch (Exception ex)
        {
            log.Warn(ex, Resources.NewContact_Failed);
        }

        return null;
    }

    /// <summary>
    /// Fills Contact from the downloaded XML, with each scalar field taking whatever
    /// GetElementValue returns for its element. Comments is reset to empty and the address book is
    /// fixed to the default. The combined address strings come from the Export*Address helpers,
    /// which also set the split fields, and email addresses are added last.
    /// </summary>
    private void ExportContactFromXml(string xml)
    {
        log.Debug(Resources.ExportContactXml_Start, _messageId);

        Contact.AddressBook = Resources.DefaultCn;
        Contact.Comments = string.Empty;

        Contact.Department = StringUtil.GetElementValue(xml, Resources.Department);
        Contact.DisplayName = StringUtil.GetElementValue(xml, Resources.DisplayName);
        Contact.FaxNumber = StringUtil.GetElementValue(xml, Resources.FaxNumber);
        Contact.HomePhoneNumber = StringUtil.GetElementValue(xml, Resources.HomeNumber);
        Contact.ImAddresses.Add(StringUtil.GetElementValue(xml, Resources.IMAddress));
        Contact.MobilePhoneNumber = StringUtil.GetElementValue(xml, Resources.MobileNumber);
        Contact.OfficePhoneNumber = StringUtil.GetElementValue(xml, Resources.WorkNumber);
        Contact.Organisation = StringUtil.GetElementValue(xml, Resources.Company);
        Contact.Title = StringUtil.GetElementValue(xml, Resources.JobTitle);
        Contact.WorkWebSite = StringUtil.GetElementValue(xml, Resources.WebPage);

        //Split name elements
        Contact.ForeName = StringUtil.GetElementValue(xml, Resources.Forename);
        Contact.MiddleName = StringUtil.GetElementValue(xml, Resources.Middlename);
        Contact.SurName = StringUtil.GetElementValue(xml, Resources.Surname);
        Contact.Prefix = StringUtil.GetElementValue(xml, Resources.Prefix);

        Contact.Manager = StringUtil.GetElementValue(xml, Resources.Manager);
        Contact.Profession = StringUtil.GetElementValue(xml, Resources.Profession);
        Contact.Location = StringUtil.GetElementValue(xml, Resources.Location);
        Contact.Spouse = StringUtil.GetElementValue(xml, Resources.Spouse);
        Contact.Assistant = StringUtil.GetElementValue(xml, Resources.Assistant);

        var birthday = StringUtil.GetElementValue(xml, Resources.Birthday);

        // Dates are parsed with DateTime.TryParse under the current culture. Empty or unparsable
        // text leaves the date fields unset instead of throwing. The text form uses the
        // DateTextFormat pattern under the culture named by GbCulture.
        if (!string.IsNullOrEmpty(birthday))
        {
            if (DateTime.TryParse(birthday, out var result))
            {
                Contact.RawBirthday = result;
                Contact.TextBirthDay = result.ToString(Resources.DateTextFormat, new CultureInfo(Resources.GbCulture));
            }
        }

        var anniversary = StringUtil.GetElementValue(xml, Resources.Anniversary);

        if (!string.IsNullOrEmpty(anniversary))
        {
            if (DateTime.TryParse(anniversary, out var result))
            {
                Contact.Anniversary = result;
            }
        }

        // get addresses
        Contact.HomeAddress = ExportHomeAddress(xml);
        Contact.WorkAddress = ExportWorkAddress(xml);
        Contact.OtherAddress = ExportOtherAddress(xml);

        ExportEmailAddresses(xml);
    }

    private void SetEmailAddress(string address, bool isSmtp)
    {
        if (!string.IsNullOrEmpty(address))
        {
            log.Debug(Resources.ExportEmailAddresses_isSMTP, address, _messageId);
            Contact.AddEmailAddress(address.ToLower(CultureInfo.InvariantCulture) + Resources.SeparatorSpace + isSmtp, isSmtp);
        }
    }

    /// <summary>
    /// Joins the non-empty values of the named elements in the order given, appending each with
    /// AppendWindowsEndOfLine. Returns an empty string when every element is missing or empty.
    /// </summary>
    private string GetAddress(string[] names, string xml)
    {
        // build up default combined address
        var sb = new StringBuilder();

        foreach (string name in names)
        {
            var element = StringUtil.GetElementValue(xml, name);

            if (!string.IsNullOrEmpty(element))
            {
                sb.AppendWindowsEndOfLine(element);
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Sets the five home address parts, then builds the combined address from the same elements in
    /// street, locality, region, postal code, country order.
    /// </summary>
    private string ExportHomeAddress(string xml)
    {
        // home address
        Contact.HomeAddressStreet = StringUtil.GetElementValue(xml, Resources.HomeStreet);
        Contact.HomeAddressCity = StringUtil.GetElementValue(xml, Resources.HomeLocality);
        Contact.HomeAddressState = StringUtil.GetElementValue(xml, Resources.HomeRegion);
        Contact.HomeAddressPostCode = StringUtil.GetElementValue(xml, Resources.HomePostalCode);
        Contact.HomeAddressCountry = StringUtil.GetElementValue(xml, Resources.HomeCountry);

        // build up default combined address
        // ReSharper disable once StringLiteralTypo
        return GetAddress(new[] { Resources.HomeStreet, Resources.HomeLocality, Resources.HomeRegion, Resources.HomePostalCode, Resources.HomeCountry }, xml);
    }

    /// <summary>
    /// Same pattern as ExportHomeAddress, using the work elements.
    /// </summary>
    private string ExportWorkAddress(string xml)
    {
        // work address
        Contact.WorkAddressStreet = StringUtil.GetElementValue(xml, Resources.WorkStreet);
        Contact.WorkAddressCity = StringUtil.GetElementValue(xml, Resources.WorkLocality);
        Contact.WorkAddressState = StringUtil.GetElementValue(xml, Resources.WorkRegion);
        Contact.WorkAddressPostCode = StringUtil.GetElementValue(xml, Resources.WorkPostalCode);
        Contact.WorkAddressCountry = StringUtil.GetElementValue(xml, Resources.WorkCountry);

        // build up default combined address
        // ReSharper disable once StringLiteralTypo
        return GetAddress(new[] { Resources.WorkStreet, Resources.WorkLocality, Resources.WorkRegion, Resources.WorkPostalCode, Resources.WorkCountry }, xml);
    }

    /// <summary>
    /// Same pattern as ExportHomeAddress, using the other-address elements.
    /// </summary>
    private string ExportOtherAddress(string xml)
    {
        // Other address
        Contact.OtherAddressStreet = StringUtil.GetElementValue(xml, Resources.OtherStreet);
        Contact.OtherAddressCity = StringUtil.GetElementValue(xml, Resources.OtherLocality);
        Contact.OtherAddressState = StringUtil.GetElementValue(xml, Resources.OtherRegion);
        Contact.OtherAddressPostCode = StringUtil.GetElementValue(xml, Resources.OtherPostalCode);
        Contact.OtherAddressCountry = StringUtil.GetElementValue(xml, Resources.OtherCountry);

        // build up default combined address
        // ReSharper disable once StringLiteralTypo
        return GetAddress(new[] { Resources.OtherStreet, Resources.OtherLocality, Resources.OtherRegion, Resources.OtherPostalCode, Resources.OtherCountry }, xml);
    }

    /// <summary>
    /// Adds Email1, Email2 and Email3 in that order, each flagged true only when its name matches
    /// the preferred one; with no preference, Email1 is preferred. Example: the preference is
    /// Email2 but only Email1 and Email3 exist, so both are added with false. If
    /// Contact.EmailAddress is still empty after that, the first non-empty of Email1 to Email3 is
    /// added again flagged true, so a flagged address exists whenever any address does.
    /// </summary>
    private void ExportEmailAddresses(string xml)
    {
        log.Debug(Resources.ExportEmailAddresses_Go, _messageId);

        var preferredAddressName = StringUtil.GetElementValue(xml, Resources.PreferredEmailAddress);

        if (string.IsNullOrEmpty(preferredAddressName))
        {
            preferredAddressName = Resources.PreferredEmail1;
        }

        var emailValue = StringUtil.GetElementValue(xml, Resources.Email1);
        if (!string.IsNullOrEmpty(emailValue))
        {
            SetEmailAddress(emailValue.ToLowerInvariant(), preferredAddressName.Equals(Resources.PreferredEmail1));
        }

        emailValue = StringUtil.GetElementValue(xml, Resources.Email2);
        if (!string.IsNullOrEmpty(emailValue))
        {
            SetEmailAddress(emailValue.ToLowerInvariant(), preferredAddressName.Equals(Resources.PreferredEmail2));
        }

        emailValue = StringUtil.GetElementValue(xml, Resources.Email3);
        if (!string.IsNullOrEmpty(emailValue))
        {
            SetEmailAddress(emailValue.ToLowerInvariant(), preferredAddressName.Equals(Resources.PreferredEmail3));
        }

        // No acceptable address to use for EmailAddress
        if (!string.IsNullOrEmpty(Contact.EmailAddress))
        {
            return;
        }

        // The fallback re-reads the elements rather than reusing the earlier values. It stops at
        // the first hit, so at most one extra address is added.
        var value = StringUtil.GetElementValue(xml, Resources.Email1);

        if (!string.IsNullOrEmpty(value))
        {
            SetEmailAddress(value.ToLowerInvariant(), true);
            return;
        }

        value = StringUtil.GetElementValue(xml, Resources.Email2);

        if (!string.IsNullOrEmpty(value))
        {
            SetEmailAddress(value.ToLowerInvariant(), true);
            return;
        }

        value = StringUtil.GetElementValue(xml, Resources.Email3);

        if (!string.IsNullOrEmpty(value))
        {
            SetEmailAddress(value.ToLowerInvariant(), true);
        }
    }
}
