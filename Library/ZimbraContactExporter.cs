/*
 * Turns one Zimbra contact or contact-group search result into the internal record, in two calls
 * that must come in order. Migrate picks the record type from the item's message type and creates
 * an empty group or contact carrying the message id. TryReport then parses the item's XML content,
 * reads its "a" elements into a name-to-value map and fills that record. A contact's lowercased
 * addresses go into the processed-id set shared with the caller, and a group's members are
 * resolved to contact ids and saved as group member records. The IMigrationStep members forward to
 * the base exporter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Zimbra;
using NLog;

/// <summary>
/// Exports one contact or contact group from the fields of its search result: Migrate sets up the
/// record, TryReport fills it. Each contact's addresses go into the set shared with the caller, and
/// a group's members are saved as members of the group.
/// </summary>
internal sealed class ZimbraContactExporter : ZimbraItemExporterBase, IMigrationStep
{
	private static readonly Logger Logger = LogManager.GetLogger(nameof(ZimbraContactExporter));

	/// <summary>
	/// Set supplied by the caller and shared with it; TryReport adds each exported contact address
	/// to it.
	/// </summary>
	private readonly HybridSet<string> _processedMailIds;

	public ZimbraContactExporter(Configuration configuration, ZimbraItem item, UserConfiguration user, ZimbraFolder zimbrafolder, ZimbraRestClient client, HybridSet<string> processedMailIds)
		: base(configuration, item, user, zimbrafolder, client)
	{
		this._processedMailIds = processedMailIds;
	}

	public void Migrate(ZimbraService zimbraService, string messageId)
	{
		this._messageId = messageId;
		// Only a Group item becomes a group; every other message type is exported as a contact.
		if (this.Item.MessageType == MessageType.Group)
		{
			base.MessageType = MessageType.Group;
			base.Group = new InternalGroup(this._configuration, this._userId) { Id = messageId, UserId = this._userId };
		}
		else
		{
			base.MessageType = MessageType.Contact;
			base.Contact = new InternalContact(this._configuration, this._userId) { Id = messageId, UserId = this._userId };
		}
	}

	public bool TryReport(IUserStatistics userStatistics)
	{
		Logger.Debug("Exporting contact {0}", this._messageId);
		// Content must be well-formed XML, since parsing throws otherwise.
		XElement element = XElement.Parse(this.Item.Content);
		// Elements without an "n" attribute are ignored; when a name repeats, the first element's
		// value wins, e.g. two "email" elements keep the first.
		Dictionary<string, string> fields = element.Elements("a")
			.Where(a => a.Attribute("n") != null)
			.GroupBy(a => (string)a.Attribute("n"))
			.ToDictionary(g => g.Key, g => g.First().Value);
		// Contacts from the global address list get a fixed address book name; all others use the
		// folder's name.
		string addressBook = this.Folder.FolderType.Equals(BasicFolderType.GalContact) ? "GAL_SHARED_CONTACT_FOLDER" : this.Folder.Name;

		if (base.Group != null)
		{
			base.Group.AddressBook = addressBook;
			// A group with no name from any source returns false, and its members are not saved.
			base.Group.Name = Field(fields, "nickname") ?? Field(fields, "fileAs") ?? Field(fields, "fullName") ?? element.GetStringAttribute("fileAsStr");
			if (string.IsNullOrEmpty(base.Group.Name))
			{
				return false;
			}
			this.SaveMembers(element, fields);
			return true;
		}

		// Relies on Migrate having created the contact record.
		InternalContact contact = base.Contact;
		contact.AddressBook = addressBook;
		contact.ForeName = Field(fields, "firstName");
		contact.MiddleName = Field(fields, "middleName");
		contact.SurName = Field(fields, "lastName");
		contact.Prefix = Field(fields, "namePrefix");
		contact.Postfix = Field(fields, "nameSuffix");
		contact.Nickname = Field(fields, "nickname");
		contact.MaidenName = Field(fields, "maidenName");
		contact.DisplayName = Field(fields, "fullName") ?? element.GetStringAttribute("fileAsStr");
		contact.Organisation = Field(fields, "company");
		contact.Title = Field(fields, "jobTitle");
		contact.Department = Field(fields, "department");
		contact.OfficePhoneNumber = Field(fields, "workPhone");
		contact.OfficePhoneNumber2 = Field(fields, "workPhone2");
		contact.HomePhoneNumber = Field(fields, "homePhone");
		contact.HomePhoneNumber2 = Field(fields, "homePhone2");
		contact.MobilePhoneNumber = Field(fields, "mobilePhone");
		contact.PagerNumber = Field(fields, "pager");
		contact.FaxNumber = Field(fields, "workFax");
		contact.HomeFaxNumber = Field(fields, "homeFax");
		contact.OtherPhoneNumber = Field(fields, "otherPhone");
		contact.CarPhoneNumber = Field(fields, "carPhone");
		contact.CompanyPhoneNumber = Field(fields, "companyPhone");
		contact.CallbackPhoneNumber = Field(fields, "callbackPhone");
		contact.AssistantPhoneNumber = Field(fields, "assistantPhone");
		contact.WorkWebSite = Field(fields, "workURL");
		contact.PersonalWebSite = Field(fields, "homeURL");
		contact.Comments = Field(fields, "notes");
		contact.HomeAddressStreet = Field(fields, "homeStreet");
		contact.HomeAddressCity = Field(fields, "homeCity");
		contact.HomeAddressState = Field(fields, "homeState");
		contact.HomeAddressPostCode = Field(fields, "homePostalCode");
		contact.HomeAddressCountry = Field(fields, "homeCountry");
		contact.WorkAddressStreet = Field(fields, "workStreet");
		contact.WorkAddressCity = Field(fields, "workCity");
		contact.WorkAddressState = Field(fields, "workState");
		contact.WorkAddressPostCode = Field(fields, "workPostalCode");
		contact.WorkAddressCountry = Field(fields, "workCountry");
		contact.OtherAddressStreet = Field(fields, "otherStreet");
		contact.OtherAddressCity = Field(fields, "otherCity");
		contact.OtherAddressState = Field(fields, "otherState");
		contact.OtherAddressPostCode = Field(fields, "otherPostalCode");
		contact.OtherAddressCountry = Field(fields, "otherCountry");
		// Up to three IM addresses are added in order, and blank ones are skipped.
		foreach (string im in new[] { "imAddress1", "imAddress2", "imAddress3" }.Select(n => Field(fields, n)).Where(v => v != null))
		{
			contact.ImAddresses.Add(im);
		}
		// An unparseable or missing birthday leaves both birthday fields unset; the text form is
		// invariant, e.g. 17 May 1980 gives "1980-05-17".
		if (DateTime.TryParse(Field(fields, "birthday"), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime birthday))
		{
			contact.RawBirthday = birthday;
			contact.TextBirthDay = birthday.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}
		if (DateTime.TryParse(Field(fields, "anniversary"), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime anniversary))
		{
			contact.Anniversary = anniversary;
		}

		// The first address is the contact's default one.
		bool first = true;
		foreach (string address in new[] { "email", "email2", "email3" }.Select(n => Field(fields, n)).Where(v => v != null))
		{
			contact.AddEmailAddress(address.ToLowerInvariant(), first);
			// The same lowercased address goes into the shared set, so the caller sees every
			// address this contact exported.
			this._processedMailIds.Add(address.ToLowerInvariant());
			first = false;
		}
		return true;
	}

	/// <summary>
	/// Members referring to a contact of the mailbox are saved by that contact's exported id;
	/// members given by address (inline members, or the older comma-separated list) by the id of
	/// the exported contact with that address, and are skipped when there is none.
	/// </summary>
	private void SaveMembers(XElement element, Dictionary<string, string> fields)
	{
		var memberIds = new List<string>();
		var addresses = new List<string>();
		foreach (XElement member in element.Elements("m"))
		{
			string value = member.GetStringAttribute("value");
			if (string.IsNullOrEmpty(value))
			{
				continue;
			}
			// A member of type "C" refers to a contact of the mailbox, and its id is built as
			// value, "-", user id, e.g. "257" for user "u1" gives "257-u1".
			if (member.GetStringAttribute("type") == "C")
			{
				memberIds.Add(value + "-" + this._userId);
			}
			else
			{
				addresses.Add(value);
			}
		}
		// The comma-separated list is trimmed and empty parts are dropped, e.g. "a@x, , b@y" adds
		// two addresses.
		addresses.AddRange((Field(fields, "dlist") ?? string.Empty).Split(',').Select(a => a.Trim()).Where(a => a.Length > 0));

		foreach (string address in addresses)
		{
			string email = StringUtil.ExtractEmailAddress(address);
			// When no address can be extracted, the lookup is skipped and the member is dropped.
			string contactId = string.IsNullOrEmpty(email) ? null : new InternalContact(this._configuration, this._userId).LocateFromEmailAddress(this._userId, email);
			if (contactId == null)
			{
				Logger.Debug("No exported contact has the address {0}, member of group {1} skipped", address, base.Group.Name);
				continue;
			}
			memberIds.Add(contactId);
		}

		// Distinct saves a member only once when it is listed both by contact and by address.
		foreach (string memberId in memberIds.Distinct())
		{
			new InternalGroupMember(this._configuration, this._userId)
			{
				UserId = this._userId,
				GroupId = base.Group.Id,
				GroupName = base.Group.Name,
				IsGroup = false,
				MemberId = memberId
			}.Save();
		}
	}

	/// <summary>
	/// Blank values become null so that the ?? fallback chains move on to the next source.
	/// </summary>
	private static string Field(Dictionary<string, string> fields, string name)
	{
		return fields.TryGetValue(name, out string value) && !string.IsNullOrWhiteSpace(value) ? value : null;
	}

	/// <summary>
	/// Forwards to the base check of whether the item has already been processed.
	/// </summary>
	bool IMigrationStep.CanHandle(string messageId)
	{
		return base.ItemHasBeenProcessed(messageId);
	}

	bool IMigrationStep.Verify(bool discover, IDbAccess db)
	{
		return base.Save(discover, db);
	}

	string IMigrationStep.GetName()
	{
		return base.GetItemDetails();
	}

	long IMigrationStep.GetOriginalSize()
	{
		return base.OriginalSize;
	}

	string IMigrationStep.GetMessageId()
	{
		return base.MessageId;
	}
}
