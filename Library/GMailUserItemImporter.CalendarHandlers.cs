/*
 * Imports a user's account-level settings by calling ImportSingle once per setting kind, in a
 * fixed order. Each call pairs a new settings item with the service method that applies it.
 * Out-of-office settings are imported last, by a separate method. The constructor stores the
 * project id in statusText, and every saved failure result carries it. The helpers below record
 * failures through ItemResult and sort exceptions by matching text in their messages.
 */
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google;
using NLog;

internal sealed partial class GMailUserItemImporter : BackoffRetryBase
{
	private readonly GMailSettingsService _gMailSettingsService;

	private readonly GoogleAdminService _googleAdminService;

	/// <summary>
	/// Both services are held for the importer's lifetime and provide the callbacks passed to
	/// ImportSingle.
	/// </summary>
	public GMailUserItemImporter(MelveVia.Migrate.Migration.Core.Configuration configuration, string projectId, GMailSettingsService gMailSettingsService, GoogleAdminService googleAdminService) : base(configuration)
	{
		base.statusText = projectId;
		_gMailSettingsService = gMailSettingsService;
		_googleAdminService = googleAdminService;
	}

	private static readonly Logger oldLogger = LogManager.GetLogger("GMailUserItemImporter");

	public void ImportAccountSettings(IUserStatistics userStatistics, UserConfiguration userConfiguration, string userEmailAddress)
	{
		// Each factory builds a fresh item bound to the current configuration. The last argument
		// is a label for that setting kind.
		ImportSingle(() => new MelveVia.Migrate.Migration.Core.InternalFilter(base.configuration), userStatistics, userEmailAddress, new StatusCallback(_gMailSettingsService.AddFilter), "Account Filter");
		ImportSingle(() => new InternalSignature(base.configuration), userStatistics, userEmailAddress, new StatusCallback(_gMailSettingsService.UpdateSignature), "Account Signature");
		ImportSingle(() => new InternalImapSettings(base.configuration), userStatistics, userEmailAddress, new StatusCallback(_gMailSettingsService.UpdateImap), "IMAP Settings");
		ImportSingle(() => new InternalPopSettings(base.configuration), userStatistics, userEmailAddress, new StatusCallback(_gMailSettingsService.UpdatePop), "POP Settings");
		ImportSingle(() => new InternalForwardingSettings(base.configuration), userStatistics, userEmailAddress, new StatusCallback(_gMailSettingsService.UpdateForwarding), "Account Forwarding Settings");
		ImportSingle(() => new InternalDelegateUser(base.configuration), userStatistics, userEmailAddress, new StatusCallback(_gMailSettingsService.AddDelegate), "Account Delegate");
		// Nicknames go through the admin service, while every setting above goes through the Gmail
		// settings service.
		ImportSingle(() => new InternalNickname(base.configuration), userStatistics, userEmailAddress, new StatusCallback(_googleAdminService.CreateNickname), "Account Nickname");
		ImportOutOfOffice(userStatistics, userEmailAddress, "Account OutOfOffice");
	}

	/// <summary>
	/// The failure is recorded under "tableName: item", and an exception is attached only when an
	/// error message is present.
	/// </summary>
	private void ProcessSingleImportFailure(IUserStatistics userStatistics, TableEntry entry, string tableName, string item, string errorMessage, int code)
	{
		// entry.Id ties the saved result to its source entry, and code is passed through
		// unchanged.
		ItemResult.SaveOtherImportResult(base.configuration, userStatistics, entry.Id, base.statusText, tableName + ": " + item, (errorMessage != null) ? new GoogleImporterException(errorMessage) : null, code);
	}

	/// <summary>
	/// This is a case-insensitive substring match, so any message containing the text counts. A
	/// null or empty message gives false.
	/// </summary>
	private static bool AlreadyExists(System.Exception exception)
	{
		if (!string.IsNullOrEmpty(exception.Message))
		{
			return exception.Message.IndexOf("Delegate already exists", StringComparison.OrdinalIgnoreCase) >= 0;
		}
		return false;
	}

	/// <summary>
	/// This works like AlreadyExists but matches the text that the entity-exists error carries.
	/// </summary>
	private static bool NicknameAlreadyExists(System.Exception exception)
	{
		if (!string.IsNullOrEmpty(exception.Message))
		{
			return exception.Message.IndexOf("Requested entity already exists", StringComparison.OrdinalIgnoreCase) >= 0;
		}
		return false;
	}
}
