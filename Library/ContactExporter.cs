/*
 * Exports PST contacts into the migration store for one user, filing each one under an address
 * book named after its folder. ExportFolder runs first for a folder: it makes sure the address
 * book exists and, when configured, creates a contact group for that folder. ExportItem then
 * handles each contact. It skips contacts found in migration history or already seen in this run,
 * checks whether the contact is already stored, and otherwise builds and saves it through
 * BuildInternalContact. Every outcome is written as an item result and added to the user
 * statistics.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Independentsoft.Pst;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using InternalContact = MelveVia.Migrate.Migration.Core.InternalContact;

internal sealed class ContactExporter : ItemExporter<Contact>
{
    /// <summary>
    /// Holds the entry key of each contact this instance has already handled. A repeat key is
    /// skipped without writing an item result.
    /// </summary>
    private readonly HybridSet<string> _addressBooks;
    /// <summary>
    /// Maps a folder's Id string to the contact group that ExportFolder created for it. ExportItem
    /// reads the group back by the same key to add members.
    /// </summary>
    private readonly Dictionary<string, InternalGroup> _addressBookGroups;

    /// <summary>
    /// The user's ImportName becomes the user id under which every record from this exporter is
    /// stored.
    /// </summary>
    public ContactExporter(Configuration configuration, UserConfiguration user, IUserStatistics userStatistics) : base(configuration, userStatistics)
    {
        _user = user;
        _userId = user.ImportName;
        _addressBooks = new HybridSet<string>(false);
        _addressBookGroups = new Dictionary<string, InternalGroup>();
    }

    private static readonly NLog.Logger Logger = LogManager.GetLogger(StringTable.GetString(2053078029));

    /// <summary>
    /// When group creation is on, this must run for a folder before its items, because ExportItem
    /// looks up the group by the same folder.Id key. An empty or null PST path sends the folder to
    /// the fixed default address book and creates no group.
    /// </summary>
    public override void ExportFolder(Folder folder, string pstFile)
    {
        var emptyMapiNormalMessageClass = string.IsNullOrEmpty(pstFile);   
        AddAddressBookIfNotExists(folder.DisplayName, emptyMapiNormalMessageClass);

        if (_configuration.CreateAddressBookGroups && !emptyMapiNormalMessageClass)
        {
            _addressBookGroups[folder.Id.ToString()] = AddressBookExporterUtil.SaveAddressBookContactGroup(_configuration, _userStatistics, folder.DisplayName, _userId);
        }
    }

    /// <summary>
    /// Formats the entry id and user id into one key, so the same PST entry exported for two users
    /// gives two distinct keys. The key drives the history lookup and the in-run dedupe, and
    /// becomes the stored contact's Id.
    /// </summary>
    public string BuildEntryKey(string entryId, string userId)
    {
        return string.Format(StringTable.GetString(2053078071), entryId, userId);
    }

    public override void ExportItem(Contact contact, IUserStatistics userStatistics, Folder folder, string folderName)
    {
        // The binary EntryId is Base64-encoded so it can sit inside the text key.
        var sourceIdentifier = BuildEntryKey(Convert.ToBase64String(contact.EntryId), _userId);
        var emptyMapiNormalMessageClass = string.IsNullOrEmpty(folderName);

        Logger.Debug(StringTable.GetString(2053078109), contact.Id);
        if (sourceIdentifier == null)
        {
            Logger.Warn(StringTable.GetString(2053078132));
            return;
        }

        // A history hit is recorded as already migrated and returns before any item result below
        // is built.
        if (MelveVia.Migrate.Common.DI.DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, sourceIdentifier))
        {
            Logger.Debug(StringTable.GetString(2053071483), sourceIdentifier);
            ItemResult.SaveAlreadyMigratedResult(_configuration, userStatistics, sourceIdentifier, _userId, MessageType.Contact,
                recordDocumentExport: true, success: true, message: StringTable.GetString(2053071545));
            return;
        }

        var itemResult = new ItemResultExport(_configuration, _userId)
        {
            Id = sourceIdentifier,
            UserId = _userId,
            DetailedType = MessageType.Contact.ToString()
        };

        // Add returns false for a key already seen in this run. Such a repeat returns with no
        // result saved and no counter changed.
        if (!_addressBooks.Add(sourceIdentifier))
        {
            return;
        }

        var saveResult = true;
        try
        {
            // The store check uses the same key that BuildInternalContact sets as the contact Id,
            // so a contact saved on an earlier run is reported as existing rather than saved
            // again.
            if (ContactAlreadyExists(sourceIdentifier, _userId) == false)
            {
                var buildContact = BuildInternalContact(contact, string.Empty, string.Empty, sourceIdentifier, folder.DisplayName);
                // An empty folderName places the contact in the same default address book that
                // ExportFolder creates for an empty PST path.
                buildContact.AddressBook = emptyMapiNormalMessageClass ? StringTable.GetString(2053078185) : folder.DisplayName;
                itemResult.Details = string.Format(StringTable.GetString(2053071534), buildContact.DisplayName);
                saveResult = buildContact.Save();

                if (_configuration.CreateAddressBookGroups && !emptyMapiNormalMessageClass)
                {
                    // The indexer throws if ExportFolder stored no group for this folder.Id. That
                    // happens after the contact is saved, and the catch below counts it as a
                    // failure.
                    AddressBookExporterUtil.AddAddressBookGroupMember(_configuration, _userStatistics, _addressBookGroups[folder.Id.ToString()], buildContact.Id, _userId);
                }

                // Counts every contact that was built and saved, whether or not Save reported
                // success.
                SavedCount++;
            }
            else
            {
                itemResult.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                itemResult.Reason = StringTable.GetString(2053071569);
            }

            // When Save returns false, no item result is written and neither counter changes.
            if (saveResult)
            {
                itemResult.Save(true);
                userStatistics.ContactExportSuccess++;
            }
        } catch (Exception ex) {
            // Any exception from building, saving or grouping still produces a persisted failure
            // result, with the exception message as its reason.
            userStatistics.ContactExportFailure++;
            itemResult.Code = ItemResult.RESULT_FAILURE;
            itemResult.Reason = ex.Message;
            itemResult.Save(true);
            Logger.Warn(ex, StringTable.GetString(2053078230) + sourceIdentifier + StringTable.GetString(2053078267));
        }
    }

	private bool ContactAlreadyExists(string contactId, string userId)
	{
		// Builds a throwaway contact that carries only the id and asks the store whether it
		// exists. Nothing is saved.
		var internalContact = new InternalContact(_configuration, userId);
        internalContact.Id = contactId;
		return internalContact.Exists();
	}

    /// <summary>
    /// Saves the address book only when no book of that name exists for the user, so several
    /// folders with the same display name share one book.
    /// </summary>
    private void AddAddressBookIfNotExists(string displayName, bool emptyMapiNormalMessageClass)
    {
        var addressBook = new InternalAddressBook(_configuration, _userId)
        {
            Name = emptyMapiNormalMessageClass ? StringTable.GetString(2053078185) : displayName
        };

        if (!addressBook.Exists())
        {
            addressBook.Save();
        }
    }

	/// <summary>
	/// Copies each PST field only when it holds a value, so empty source fields leave the contact's
	/// defaults as they are. Title feeds both Prefix and Title. ExportItem passes empty fileName
	/// and recipientId, so from there the recipient address is skipped and the last display-name
	/// fallback comes from the string table.
	/// </summary>
	protected InternalContact BuildInternalContact(Contact contact, string fileName, string recipientId, string sourceIdentifier, string folderName)
	{
        var internalContact = new InternalContact(_configuration, _userId) {Id = sourceIdentifier};
        if (!string.IsNullOrEmpty(contact.GivenName)) {
			internalContact.ForeName = contact.GivenName;
        }
        if (!string.IsNullOrEmpty(contact.Surname)) {
			internalContact.SurName = contact.Surname;
		}
		if (!string.IsNullOrEmpty(contact.MiddleName)) {
			internalContact.MiddleName = contact.MiddleName;
		}
		if (!string.IsNullOrEmpty(contact.Generation)) {
			internalContact.Postfix = contact.Generation;
		}
		if (!string.IsNullOrEmpty(contact.Nickname)) {
			internalContact.Nickname = contact.Nickname;
		}
        if (!string.IsNullOrEmpty(contact.GivenName)) {
			internalContact.ForeName = contact.GivenName;
		}
		if (!string.IsNullOrEmpty(contact.Surname)) {
			internalContact.SurName = contact.Surname;
		}
		if (!string.IsNullOrEmpty(contact.MiddleName)) {
			internalContact.MiddleName = contact.MiddleName;
		}
        if (!string.IsNullOrEmpty(contact.Title)) {
			internalContact.Prefix = contact.Title;
		}
        if (!string.IsNullOrEmpty(contact.Nickname)) {
			internalContact.Nickname = contact.Nickname;
		}
        if (!string.IsNullOrEmpty(contact.Body)) {
			internalContact.Comments = contact.Body;
		}
		if (!string.IsNullOrEmpty(contact.Profession)) {
			internalContact.Profession = contact.Profession;
		}
        // DateTime.MinValue marks an unset birthday. A set birthday is stored both raw and as
        // text, using a format and culture taken from the string table. WeddingAnniversary below
        // follows the same MinValue rule.
        if (contact.Birthday != DateTime.MinValue) {
            internalContact.RawBirthday = contact.Birthday;
            internalContact.TextBirthDay = contact.Birthday.ToString(StringTable.GetString(2053078785), new CultureInfo(StringTable.GetString(2053078832)));
		}
		if (!string.IsNullOrEmpty(contact.BusinessAddress)) {
			internalContact.WorkAddress = contact.BusinessAddress;
		}
		if (!string.IsNullOrEmpty(contact.BusinessAddressStreet)) {
			internalContact.WorkAddressStreet = contact.BusinessAddressStreet;
		}
        if (!string.IsNullOrEmpty(contact.BusinessAddressCity)) {
			internalContact.WorkAddressCity = contact.BusinessAddressCity;
		}
		if (!string.IsNullOrEmpty(contact.BusinessAddressState)) {
			internalContact.WorkAddressState = contact.BusinessAddressState;
		}
        if (!string.IsNullOrEmpty(contact.BusinessAddressCountry)) {
			internalContact.WorkAddressCountry = contact.BusinessAddressCountry;
		}
        if (!string.IsNullOrEmpty(contact.BusinessAddressPostalCode)) {
			internalContact.WorkAddressPostCode = contact.BusinessAddressPostalCode;
		}
		if (!string.IsNullOrEmpty(contact.OtherAddress)) {
			internalContact.OtherAddress = contact.OtherAddress;
		}
		if (!string.IsNullOrEmpty(contact.OtherAddressStreet)) {
			internalContact.OtherAddressStreet = contact.OtherAddressStreet;
		}
        if (!string.IsNullOrEmpty(contact.OtherAddressCity)) {
			internalContact.OtherAddressCity = contact.OtherAddressCity;
		}
		if (!string.IsNullOrEmpty(contact.OtherAddressState)) {
			internalContact.OtherAddressState = contact.OtherAddressState;
		}
        if (!string.IsNullOrEmpty(contact.OtherAddressCountry)) {
			internalContact.OtherAddressCountry = contact.OtherAddressCountry;
		}
        if (!string.IsNullOrEmpty(contact.OtherAddressPostalCode)) {
			internalContact.OtherAddressPostCode = contact.OtherAddressPostalCode;
		}
		if (!string.IsNullOrEmpty(contact.HomeAddress)) {
			internalContact.HomeAddress = contact.HomeAddress;
		}
		if (!string.IsNullOrEmpty(contact.HomeAddressStreet)) {
			internalContact.HomeAddressStreet = contact.HomeAddressStreet;
		}
        if (!string.IsNullOrEmpty(contact.HomeAddressCity)) {
			internalContact.HomeAddressCity = contact.HomeAddressCity;
		}
		if (!string.IsNullOrEmpty(contact.HomeAddressState)) {
			internalContact.HomeAddressState = contact.HomeAddressState;
		}
        if (!string.IsNullOrEmpty(contact.HomeAddressCountry)) {
			internalContact.HomeAddressCountry = contact.HomeAddressCountry;
		}
        if (!string.IsNullOrEmpty(contact.HomeAddressPostalCode)) {
			internalContact.HomeAddressPostCode = contact.HomeAddressPostalCode;
		}
        if (contact.WeddingAnniversary != DateTime.MinValue) {
			internalContact.Anniversary = contact.WeddingAnniversary;
		}
        if (!string.IsNullOrEmpty(contact.SpouseName)) {
			internalContact.Spouse = contact.SpouseName;
		}
		if (!string.IsNullOrEmpty(contact.AssistentName)) {
			internalContact.Assistant = contact.AssistentName;
		}
        if (!string.IsNullOrEmpty(contact.Title)) {
			internalContact.Title = contact.Title;
		}
        if (!string.IsNullOrEmpty(contact.DepartmentName)) {
			internalContact.Department = contact.DepartmentName;
		}
        if (!string.IsNullOrEmpty(contact.ManagerName)) {
			internalContact.Manager = contact.ManagerName;
		}
        if (!string.IsNullOrEmpty(contact.OfficeLocation)) {
			internalContact.Location = contact.OfficeLocation;
		}
        if (!string.IsNullOrEmpty(contact.CompanyName)) {
			internalContact.Organisation = contact.CompanyName;
		}
		if (!string.IsNullOrEmpty(contact.BusinessPhone)) {
			internalContact.OfficePhoneNumber = contact.BusinessPhone;
		}
        if (!string.IsNullOrEmpty(contact.BusinessPhone2)) {
			internalContact.OfficePhoneNumber2 = contact.BusinessPhone2;
		}
        if (!string.IsNullOrEmpty(contact.BusinessFax)) {
			internalContact.FaxNumber = contact.BusinessFax;
		}
		if (!string.IsNullOrEmpty(contact.HomePhone)) {
			internalContact.HomePhoneNumber = contact.HomePhone;
		}
		if (!string.IsNullOrEmpty(contact.HomeFax)) {
			internalContact.HomeFaxNumber = contact.HomeFax;
		}
		if (!string.IsNullOrEmpty(contact.CellularPhone)) {
			// Mobile numbers have their non-ASCII characters replaced by a string-table
			// replacement before storage. The other phone fields are copied unchanged.
			internalContact.MobilePhoneNumber = StringUtil.ReplaceNonASCIICharacters(contact.CellularPhone, StringTable.GetString(2053078828));
		}
		if (!string.IsNullOrEmpty(contact.Pager)) {
			internalContact.PagerNumber = contact.Pager;
		}
		if (!string.IsNullOrEmpty(contact.OtherPhone)) {
			internalContact.OtherPhoneNumber = contact.OtherPhone;
		}
        if (!string.IsNullOrEmpty(contact.CallbackPhone)) {
			internalContact.CallbackPhoneNumber = contact.CallbackPhone;
		}
        if (!string.IsNullOrEmpty(contact.AssistentPhone)) {
			internalContact.AssistantPhoneNumber = contact.AssistentPhone;
		}
        if (!string.IsNullOrEmpty(contact.CarPhone)) {
			internalContact.CarPhoneNumber = contact.CarPhone;
		}
        if (!string.IsNullOrEmpty(contact.CompanyMainPhone)) {
			internalContact.CompanyPhoneNumber = contact.CompanyMainPhone;
		}
        if (!string.IsNullOrEmpty(contact.BusinessHomePage)) {
			internalContact.WorkWebSite = contact.BusinessHomePage;
		}
		var isPreferred = true;

		string recipientAddress;
		if (!string.IsNullOrEmpty(recipientId))
		{
			recipientAddress = ExtractEmailAddress(recipientId);
			if (StringUtil.IsValidEmail(recipientAddress))
			{
				internalContact.AddEmailAddress(string.Format(StringTable.GetString(2053078820), recipientAddress, isPreferred), isPreferred);
				isPreferred = false;
			}
		}

		string email1Address;
		if (!string.IsNullOrEmpty(contact.Email1Address))
		{
			email1Address = ExtractEmailAddress(contact.Email1Address);
			if (StringUtil.IsValidEmail(email1Address))
			{
				internalContact.AddEmailAddress(string.Format(StringTable.GetString(2053078820), email1Address, isPreferred), isPreferred);
				isPreferred = false;
			}
            else if (!TryAddEmailAddress(contact.Email1DisplayAs, internalContact, ref isPreferred))
			{
				TryAddEmailAddress(contact.Email1DisplayName, internalContact, ref isPreferred);
			}
		}

		string email2Address;
		if (!string.IsNullOrEmpty(contact.Email2Address))
		{
			email2Address = ExtractEmailAddress(contact.Email2Address);
			if (StringUtil.IsValidEmail(email2Address))
			{
				internalContact.AddEmailAddress(string.Format(StringTable.GetString(2053078820), email2Address, isPreferred), isPreferred);
				isPreferred = false;
			}
            else if (!TryAddEmailAddress(contact.Email2DisplayAs, internalContact, ref isPreferred))
			{
                TryAddEmailAddress(contact.Email2DisplayName, internalContact, ref isPreferred);
			}
		}

		string email3Address;
		if (!string.IsNullOrEmpty(contact.Email3Address))
		{
			email3Address = ExtractEmailAddress(contact.Email3Address);
			if (StringUtil.IsValidEmail(email3Address))
			{
				internalContact.AddEmailAddress(string.Format(StringTable.GetString(2053078820), email3Address, isPreferred), isPreferred);
				isPreferred = false;
			}
            else if (!TryAddEmailAddress(contact.Email3DisplayAs, internalContact, ref isPreferred))
			{
                TryAddEmailAddress(contact.Email3DisplayName, internalContact, ref isPreferred);
			}
		}

		if (!string.IsNullOrEmpty(contact.InstantMessengerAddress))
		{
			// The IM address is combined with a fixed string-table value through the same format
			// used for email entries.
			internalContact.ImAddresses.Add(string.Format(StringTable.GetString(2053078820), contact.InstantMessengerAddress, StringTable.GetString(2053078866)));
		}
		// Display name falls back to the contact's EmailAddress property, then to fileName, then
		// to a string-table default.
		if (!string.IsNullOrEmpty(contact.DisplayName))
		{
			internalContact.DisplayName = contact.DisplayName;
		}
		else if (!string.IsNullOrEmpty(internalContact.EmailAddress))
		{
			internalContact.DisplayName = internalContact.EmailAddress;
		}
		else
		{
			internalContact.DisplayName = (!string.IsNullOrEmpty(fileName) ? fileName : StringTable.GetString(2053078849));
		}
		return internalContact;
	}

	/// <summary>
	/// Returns true only when the text is a valid email and was added. The ref flag keeps the
	/// caller's preferred state in step, so an address added here also demotes every later one.
	/// </summary>
	private bool TryAddEmailAddress(string displayName, InternalContact contact, ref bool isPreferred)
	{
        if (!string.IsNullOrEmpty(displayName) && StringUtil.IsValidEmail(displayName))
		{
			contact.AddEmailAddress(string.Format(StringTable.GetString(2053078820), displayName, isPreferred), isPreferred);
			isPreferred = false;
			return true;
		}
		return false;
	}

	public static string ExtractEmailAddress(string emailAddressStr)
	{
		var colonIndex = emailAddressStr.IndexOf(':');
		if (colonIndex <= 0)
		{
			return emailAddressStr;
		}
		return emailAddressStr.Substring(colonIndex + 1);
	}
}
