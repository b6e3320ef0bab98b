/*
 * Uploads one address book's contacts to cloud storage. ProcessContacts queries the stored entries
 * for the user and book name and handles up to ten of them at once. Each entry is loaded as a
 * contact and checked against the migration history. A contact already in the history is recorded
 * as existing without an upload; any other is uploaded and recorded as a success. The upload
 * writes a vCard file, then its JSON metadata, then publishes that metadata. Each item failure is
 * recorded without stopping the others, and all result recording is serialized through _lock.
 * Email and IM addresses are rewritten through domain replacement before anything is built.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using NLog;
using vCards;
using static MelveVia.Migrate.Common.Constants;

namespace MelveVia.Migrate.Migration.Core.Storage;

public class CloudStorageContactImporter : CloudStorageImporter
{
	/// <summary>
	/// Serializes ItemResultsHelper.ProcessResults calls made by the parallel workers.
	/// </summary>
	private readonly object _lock = new();
	private static readonly Logger _logger = LogManager.GetLogger("CloudStorageContactImporter");

	public CloudStorageContactImporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, CloudStorageService storageService)
		: base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Contacts, typeof(InternalContact))
	{
	}

	public void ProcessContacts(InternalAddressBook addressBook)
	{
		_logger.Debug("ProcessContacts: Address book {A}", addressBook.Name);

		_userStatistics.UpdateStatus("Processing contacts in " + addressBook.Name, MigrationState.InProgress);

		ProcessContactsInternal(addressBook);
	}

	private void ProcessContactsInternal(InternalAddressBook addressBook)
	{
		try
		{
			// Query filter that selects rows for this profile whose address book folder equals the
			// book's name.
			var keyValues = new Dictionary<string, object>
			{
				{ "inc_profile_id", _userId },
				{ "sc_abook_folder", addressBook.Name }
			};

			var entries = _dbAccess.GetEntries(keyValues, false);
			var options = new ParallelOptions
			{
				MaxDegreeOfParallelism = 10
			};
			// A worker exception, such as the DatabaseException thrown when a contact fails to
			// load, ends the loop and is caught below.
			Parallel.ForEach(entries, options, ProcessContact);
		}
		catch (Exception ex)
		{
			// Query and loop failures alike reach the caller as CoreImportException, with the
			// original exception kept as the inner exception.
			throw new CoreImportException("Error while getting contacts for uploading... " + ex.Message, ex);
		}
	}

	/// <summary>
	/// Make json metadata object of og contact and upload it to cloud store
	/// </summary>
	/// <param name="contact"></param>
	private void ProcessContactItem(InternalContact contact)
	{
		try
		{
			var migrationHistoryWorkerManager = DIProvider.Resolve<IMigrationHistoryWorkerManager>();
			// A contact already in the history for this user is not uploaded again; it is recorded
			// as a success with the "exists" result instead.
			if (migrationHistoryWorkerManager.HadHistoryResult(_configuration, _userId, contact.Id))
			{
				_logger.Debug("ProcessContactItem: Item is uploaded to S3, no need to upload again: {Id}", contact.Id);
				lock (_lock)
				{
					ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
					[
						new BatchResult(contact.Id, ItemResult.RESULT_SUCCESS_EXISTS, "Item is already uploaded to S3 in the previous upload cycle.")
					], MessageType.Contact, [new ImportMessageBase(contact.Id)],  _userId);
				}
				return;
			}
			else
			{
				_logger.Debug("ProcessContactItem: Item is not uploaded to S3, uploading: {Id}", contact.Id);
				// The upload runs outside the lock, so uploads proceed in parallel and only result
				// recording is serialized; success is recorded only if the upload did not throw.
				ProcessContactItemInternal(contact);
				lock (_lock)
				{
					ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
					[
						new BatchResult(contact.Id, ItemResult.RESULT_SUCCESS, "Item uploaded to S3")
					], MessageType.Contact, [new ImportMessageBase(contact.Id)], _userId);
				}
			}
		}
		catch (Exception ex)
		{
			// Any exception, including one thrown while recording a result, becomes a failure
			// result for this contact and is not rethrown, so the other contacts keep going.
			lock (_lock)
			{
				ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
				[
					new BatchResult(contact.Id, ItemResult.RESULT_FAILURE, ex.Message)
				], MessageType.Contact, _userId);
			}
		}
	}

	/// <summary>
	/// Upload contact vCard and its json metadata to cloud storage
	/// </summary>
	/// <param name="c"></param>
	private void ProcessContactItemInternal(InternalContact c)
	{
		try
		{
			_logger.Debug("ProcessContact: Upload contact with id {Id}", c.Id);

			// The address book name is attached to the content references as extra metadata.
			var additionalMetadata = new Dictionary<string, string>
			{
				{ "addressbook", c.AddressBook }
			};

			//Process email addresses: De-reference and replace domain
			c.EmailAddresses = ProcessEmailAddresses(c.EmailAddresses);
			// The contact is changed in place, so the vCard and the JSON metadata built below both
			// carry the rewritten addresses.
			c.ImAddresses = ProcessEmailAddresses(c.ImAddresses);

			//Build content reference from contact mailMetadata.
			var ccrs = BuildContentReferences(
				true,
				c.Id,
				StorageObjectType.Contacts,
				"vCard v3 contact",
				null,
				c.MD5Hash,
				StorageFileObjectType.None,
				additionalMetadata
			);

			// In deprovisioning mode the vCard file is skipped, and only the JSON metadata is
			// uploaded and published.
			if (!_configuration.IsDeprovisioningMode)
			{
				var bytes = BuildV3VCard(c);
				_storageService.UploadObject(ccrs.File, bytes);
			}
			
			
			using (var metadataStream = _storageService.GenerateJsonMetaDataStream(c))
			{
				_storageService.UploadObject(ccrs.Json, metadataStream, false);
			}
			
			// Publishing happens only after both uploads succeed, because an upload failure throws
			// first.
			PublishItemMetadata(c, ccrs.Json.ObjectName, MessageType.Contact);
		}
		catch (Exception ex)
		{
			_logger.Error(ex, "ProcessContact: Failed to process contact with id {Id}", c.Id);
			// Rethrown so ProcessContactItem records the failure for this contact.
			throw;
		}
	}

	/// <summary>
	/// Process email addresses to un-aliases and de-referenced emails via domain replacer.
	/// </summary>
	/// <param name="emailAddresses"></param>
	/// <returns></returns>
	private List<string> ProcessEmailAddresses(List<string> emailAddresses)
	{
		var result = new List<string>();
		foreach (var emailAddress in emailAddresses)
		{
			// Null or empty entries are dropped from the result rather than copied.
			if (!string.IsNullOrEmpty(emailAddress))
			{
				var parts = emailAddress.Split([':']);
				if (parts is [_, _] && !string.IsNullOrEmpty(parts[0]))
				{
					var type = parts[0].ToLowerInvariant();
					var address = parts[1];
					// The text before the colon is lowercased; the part after the colon is what
					// goes through domain replacement.
					DomainReplacer.ReplaceDomainAddreses(ref address, DomainReplacementType.Contact, _configuration);
					result.Add(type + ":" + address);
				}
				else
				{
					result.Add(emailAddress);
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Create contact vCard v3.0 data from convert contact from storage metadata 
	/// </summary>
	/// <param name="oc"></param>
	/// <returns></returns>
	private byte[] BuildV3VCard(InternalContact oc)
	{
		var vCard = new vCard
		{
			DisplayName = oc.DisplayName,
			FamilyName = oc.SurName,
			GivenName = oc.ForeName,
			NamePrefix = oc.Prefix,
			NameSuffix = oc.Postfix,
			Organization = oc.Organisation,
			Title = oc.Title,
			Department = oc.Department,
			AdditionalNames = oc.MiddleName,
			Office = oc.Location,
			Role = oc.Profession
		};

		// The epoch value marks a missing birthday, so in that case no birth date is set on the
		// card.
		if (oc.RawBirthday != DateTimeUtility.EpochTime)
			vCard.BirthDate = oc.RawBirthday;

		// NickName (vCardprop "nickname"):
		vCard.Nicknames.Add(oc.Nickname);
		var middleNames =  new vCardSubproperty("parameter", oc.MiddleName);

		// add the delivery address (could be multiple addresses):
		var address = new vCardDeliveryAddress
		{
			IsHome = true,
			City = oc.HomeAddressCity,
			Country = oc.HomeAddressCountry,
			PostalCode = oc.HomeAddressPostCode,
			Street = oc.HomeAddressStreet,
			AddressType = vCardDeliveryAddressTypes.Home
		};

		// HOME ADDRESS STATE (vCardprop "state"):
		address.Region = oc.HomeAddressState;


		// add the delivery address (could be multiple addresses):

		var address2 = new vCardDeliveryAddress
		{
			City = oc.OtherAddressCity,
			Country = oc.OtherAddressCountry,
			PostalCode = oc.OtherAddressPostCode,
			Street = oc.OtherAddressStreet,
			AddressType = vCardDeliveryAddressTypes.Default
		};

		address2.Region = oc.OtherAddressState;

		var address3 = new vCardDeliveryAddress
		{
			IsWork = true,
			City = oc.WorkAddressCity,
			Country = oc.WorkAddressCountry,
			PostalCode = oc.WorkAddressPostCode,
			Street = oc.WorkAddressStreet,
			AddressType = vCardDeliveryAddressTypes.Work
		};

		address3.Region = oc.WorkAddressState;

		// All three addresses are added in the order home, other, work, even when their fields are
		// empty.
		vCard.DeliveryAddresses.Add(address);
		vCard.DeliveryAddresses.Add(address2);
		vCard.DeliveryAddresses.Add(address3);

		var emailAddress = new vCardEmailAddress
		{
			Address = oc.EmailAddress,
			EmailType = vCardEmailAddressType.Internet,
			IsPreferred = true
		};

		// The main EmailAddress comes first and is marked preferred, followed by each rewritten
		// entry of EmailAddresses in list order.
		vCard.EmailAddresses.Add(emailAddress);

		foreach (var ea in oc.EmailAddresses)
		{
			vCard.EmailAddresses.Add(new vCardEmailAddress(ea));
		}

		// Eleven phone entries follow, each added whatever its number; FaxNumber is typed WorkFax,
		// while HomeFaxNumber gets the plain Fax type.
		var phoneHome = new vCardPhone
		{
			IsHome = true,
			IsPreferred = true,
			FullNumber = oc.HomePhoneNumber,
			PhoneType = vCardPhoneTypes.Home
		};
		vCard.Phones.Add(phoneHome);

		var phoneHome2 = new vCardPhone
		{
			IsHome = true,
			FullNumber = oc.HomePhoneNumber2,
			PhoneType = vCardPhoneTypes.Home
		};
		vCard.Phones.Add(phoneHome2);

		var phoneWork = new vCardPhone
		{
			IsWork = true,
			IsPreferred = true,
			FullNumber = oc.OfficePhoneNumber,
			PhoneType = vCardPhoneTypes.Work
		};
		vCard.Phones.Add(phoneWork);

		var phoneWork2 = new vCardPhone
		{
			IsWork = true,
			FullNumber = oc.OfficePhoneNumber2,
			PhoneType = vCardPhoneTypes.Work
		};
		vCard.Phones.Add(phoneWork2);

		var phoneMobile = new vCardPhone
		{
			IsCellular = true,
			FullNumber = oc.MobilePhoneNumber,
			PhoneType = vCardPhoneTypes.Cellular
		};
		vCard.Phones.Add(phoneMobile);

		var phoneCar = new vCardPhone
		{
			IsCar = true,
			FullNumber = oc.CarPhoneNumber,
			PhoneType = vCardPhoneTypes.Car
		};
		vCard.Phones.Add(phoneCar);

		var phoneFax = new vCardPhone
		{
			IsFax = true,
			FullNumber = oc.FaxNumber,
			PhoneType = vCardPhoneTypes.WorkFax
		};
		vCard.Phones.Add(phoneFax);

		var phoneFax2 = new vCardPhone
		{
			IsFax = true,
			FullNumber = oc.HomeFaxNumber,
			PhoneType = vCardPhoneTypes.Fax
		};
		vCard.Phones.Add(phoneFax2);

		var phoneVoip = new vCardPhone
		{
			IsVoice = true,
			FullNumber = oc.VoipNumber,
			PhoneType = vCardPhoneTypes.Voice
		};
		vCard.Phones.Add(phoneVoip);

		var phonePager = new vCardPhone
		{
			IsPager = true,
			FullNumber = oc.PagerNumber,
			PhoneType = vCardPhoneTypes.Pager
		};
		vCard.Phones.Add(phonePager);

		var phoneOther = new vCardPhone
		{
			FullNumber = oc.OtherPhoneNumber,
			PhoneType = vCardPhoneTypes.Default

		};

		vCard.Phones.Add(phoneOther);

		var homeWebsite = new vCardWebsite
		{
			IsPersonalSite = true,
			Url = oc.PersonalWebSite,
			WebsiteType = vCardWebsiteTypes.Personal
		};
		vCard.Websites.Add(homeWebsite);

		var workWebsite = new vCardWebsite
		{
			IsWorkSite = true,
			Url = oc.WorkWebSite,
			WebsiteType = vCardWebsiteTypes.Work
		};
		vCard.Websites.Add(workWebsite);

		var note = new vCardNote(oc.Comments);
		vCard.Notes.Add(note);


		var writer = new vCardStandardWriter();

		// write the contact to a string:
		string cardString;
		using (var sw = new StringWriter())
		{
			// The writer is given UTF-8's charset name, and the text is then encoded as UTF-8
			// bytes to match that declared charset.
			writer.Write(vCard, sw, System.Text.Encoding.UTF8.HeaderName);
			cardString = sw.ToString();
		}
		return System.Text.Encoding.UTF8.GetBytes(cardString);
	}

	private void ProcessContact(TableEntry entry)
	{
		var contact = new InternalContact(_configuration, _userId);
		// A failed load throws DatabaseException outside ProcessContactItem's handler, so it ends
		// the whole parallel run instead of being recorded as one item's failure.
		if (contact.Load(entry.Id))
		{
			ProcessContactItem(contact);
			return;
		}

		throw new DatabaseException("Unable to load contact " + entry.Id + " from the database");
	}

}
