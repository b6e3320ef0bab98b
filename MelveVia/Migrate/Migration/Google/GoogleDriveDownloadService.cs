/*
 * Works out where a Google Drive file or revision can be downloaded from, and produces its content
 * stream for migration. Native Google editor types use an export link, with the format chosen
 * through UserImporterBase.ExportMimeTypes; other types use the plain download URL.
 * CreateSourceStream gives a FileSourceStream a callback into GetDocumentStream. That method
 * fetches Drive metadata while the document has no location, caches the location on the document,
 * renews the OAuth token when needed and records size statistics. Forms take a separate export
 * path with recursive retries, and every download shares the OAuth parameters built in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Common.Extensions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Google.Export;
using MelveVia.Migrate.Migration.Google.Exceptions;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using Google.GData.Client;
using NLog;
using File = Google.Apis.Drive.v2.Data.File;

namespace MelveVia.Migrate.Migration.Google;

internal sealed partial class GoogleDriveDownloadService : ServiceBase
{
	private static readonly Logger logger = LogManager.GetLogger("GoogleDriveFileDownloadService");

	private readonly string userName;

	/// <summary>
	/// Built once per service with the Drive scope; GetDocumentStream renews its token when
	/// AccessToken is empty or TokenExpiry has passed, and GetFormStream takes its User.
	/// </summary>
	private readonly OAuth2Parameters oauthParameters;

	private readonly DriveService driveService;

	private readonly WebRequestHelper webRequestHelper;

	/// <summary>
	/// Chooses Backup or Import as the direction of the token helper used for renewals, and is also
	/// passed into the OAuth parameters.
	/// </summary>
	private readonly bool isBackup;

	private readonly IUserStatistics userStatistics;

	private readonly UserConfiguration userConfiguration;

	public GoogleDriveDownloadService(Configuration configuration, DriveService driveService, UserConfiguration userConfiguration, string userName, string user, bool isBackup)
		: base(configuration)
	{
		this.driveService = driveService;
		this.userName = userName;
		// Purpose is Archive when the configuration is an archive run, otherwise Migration.
		oauthParameters = BuildOAuth2Parameters(_configuration, user, isBackup, DriveService.Scope.Drive, _configuration.IsArchive ? global::MelveVia.Migrate.Migration.Core.MaaS.Purpose.Archive : global::MelveVia.Migrate.Migration.Core.MaaS.Purpose.Migration);
		webRequestHelper = new WebRequestHelper(configuration);
		this.isBackup = isBackup;
		this.userConfiguration = userConfiguration;
		// Throws during construction if no IStatisticsManager is registered, so an instance never
		// exists without userStatistics.
		IStatisticsManager statisticsManager = DIProvider.Resolve<IStatisticsManager>() ?? throw new InvalidOperationException("IStatisticsManager service not registered");
		userStatistics = statisticsManager.GetUserStatistics(_configuration, this.userName);
	}

	/// <summary>
	/// Unlike GetFileDownloadLocation, an empty location here always throws, with no capability
	/// check: a native type without the mapped export link and a binary revision without
	/// DownloadUrl both end as DownloadFileRestrictedException.
	/// </summary>
	public static string GetRevisionDownloadLocation(Revision revision)
	{
		ThrowIf.Argument.IsNull(revision, "revision");
		string streamLocation;
		switch (revision.MimeType)
		{
			case "application/vnd.google-apps.spreadsheet":
			case "application/vnd.google-apps.document":
			case "application/vnd.google-apps.drawing":
			case "application/vnd.google-apps.presentation":
			case "application/vnd.google-apps.script":
				streamLocation = GetRevisionExportLink(revision);
				break;
			default:
				streamLocation = ((!string.IsNullOrEmpty(revision.DownloadUrl)) ? revision.DownloadUrl : string.Empty);
				break;
		}
		if (string.IsNullOrEmpty(streamLocation))
		{
			logger.Warn("Stream location is null/empty for revision with Id '{revisionId}' of file '{revision.OriginalFilename}'", revision.Id, revision.OriginalFilename);
			throw new DownloadFileRestrictedException($"Current user cannot download the revision {revision.Id} of file '{revision.OriginalFilename}'");
		}
		return streamLocation;
	}

	/// <summary>
	/// Returns empty when ExportLinks is null or lacks the mapped format, leaving the throw to
	/// GetRevisionDownloadLocation.
	/// </summary>
	private static string GetRevisionExportLink(Revision revision)
	{
		string exportLink = string.Empty;
		// The export format is looked up in UserImporterBase.ExportMimeTypes by MIME type; an unlisted native
		// type throws KeyNotFoundException here rather than returning empty.
		if (revision.ExportLinks != null && revision.ExportLinks.TryGetValue(UserImporterBase.ExportMimeTypes[revision.MimeType], out var value))
		{
			exportLink = value;
		}
		if (string.IsNullOrEmpty(exportLink))
		{
			return string.Empty;
		}
		return exportLink;
	}

	/// <summary>
	/// An empty result becomes DownloadFileRestrictedException only when CanDownload is explicitly
	/// false; with CanDownload true or unset the empty string is returned, and GetDocumentStream
	/// reports it as an unsupported MIME type.
	/// </summary>
	public static string GetFileDownloadLocation(File file)
	{
		string streamLocation;
		switch (file.MimeType)
		{
			case "application/vnd.google-apps.spreadsheet":
			case "application/vnd.google-apps.document":
			case "application/vnd.google-apps.drawing":
			case "application/vnd.google-apps.presentation":
			case "application/vnd.google-apps.script":
				streamLocation = GetFileExportLink(file);
				break;
			default:
				streamLocation = ((!string.IsNullOrEmpty(file.DownloadUrl)) ? file.DownloadUrl : string.Empty);
				break;
		}
		if (string.IsNullOrEmpty(streamLocation) && file.Capabilities.CanDownload.HasValue && !file.Capabilities.CanDownload.Value)
		{
			logger.Warn("Stream location is null/empty and capability.CanDownload is false for the file {FileId}", file.Id);
			throw new DownloadFileRestrictedException("Current user can not download the file " + file.Id);
		}
		return streamLocation;
	}

	private static string GetFileExportLink(File file)
	{
		string result = string.Empty;
		// The native MIME type selects the export format, and that format's link is read from
		// ExportLinks; a missing link yields empty.
		if (file.ExportLinks != null && file.ExportLinks.TryGetValue(UserImporterBase.ExportMimeTypes[file.MimeType], out var value))
		{
			result = value;
		}
		return result;
	}

	public IDisposableSourceStream CreateSourceStream(DisposableStreamGetterOptions options)
	{
		// Each source stream gets its own temp path from a fresh GUID, captured by the callback so
		// every range request for that document shares it; retries start at zero.
		string tempPath = _configuration.StorageContext.GetTempFolder(_configuration.ApplicationName) + Guid.NewGuid();
		return new FileSourceStream(tempPath, (doc, byteRangeStart, byteRangeEnd) => GetDocumentStream(doc, byteRangeStart, byteRangeEnd, tempPath, options, 0));
	}

	private Stream GetDocumentStream(InternalDocument document, long byteRangeStart, long byteRangeEnd, string tempPath, DisposableStreamGetterOptions options, int retryCount)
	{
		File driveFile;
		Stream stream;
		// Forms skip the metadata and token steps and are exported whole by GetFormStream.
		if (document.MimeType == "application/vnd.google-apps.form")
		{
			stream = GetFormStream(document, retryCount);
		}
		else
		{
			// Metadata is fetched only while the document has no location, so later range requests
			// on the same document reuse the cached StreamLocation without another Drive call.
			if (string.IsNullOrEmpty(document.StreamLocation))
			{
				string originalLocation = InternalDocument.GetOriginalLocation(_configuration, document);
				logger.Debug("Getting document stream location for: {DocumentId}", document.Id);
				FilesResource.GetRequest request = driveService.Files.Get(originalLocation);
				// SupportsAllDrives follows IsTeamDriveItem, and the field list limits the
				// response to what the steps below read.
				request.SupportsAllDrives = document.IsTeamDriveItem;
				request.Fields = "id,quotaBytesUsed,downloadUrl,mimeType,exportLinks,capabilities(canDownload),originalFilename";
				driveFile = GoogleExtensions.ExecuteWithRetry<File>(request, _configuration, new List<System.Net.HttpStatusCode>
				{
					System.Net.HttpStatusCode.NotFound
				}, ReturnBehaviour.Null, originalLocation, -1, null, ScopeMessageType.Unknown, null, "GetGoogleDriveFileStream");
				// A null result, which the NotFound code and ReturnBehaviour.Null arguments allow
				// for, is reported as a missing file.
				if (driveFile == null)
				{
					throw new DocumentExporterException("File " + document.Id + " not found. This may indicate a permissions issue.");
				}
				// Files using more than 0 and fewer than 10485760 bytes of quota drop the temp
				// path: 2000000 bytes passes null onward, while 0, 10485760 or an unset quota
				// keeps the GUID path.
				long? quotaBytesUsed = driveFile.QuotaBytesUsed;
				if (quotaBytesUsed.HasValue)
				{
					quotaBytesUsed = driveFile.QuotaBytesUsed;
					long bound = 0L;
					if (quotaBytesUsed.GetValueOrDefault() > bound && quotaBytesUsed.HasValue)
					{
						quotaBytesUsed = driveFile.QuotaBytesUsed;
						bound = 10485760L;
						if (quotaBytesUsed.GetValueOrDefault() < bound && quotaBytesUsed.HasValue)
						{
							tempPath = null;
						}
					}
				}
				document.StreamLocation = GetFileDownloadLocation(driveFile);
				logger.Debug("Obtained document stream location for: {DocumentId}. {DocumentStreamLocation}", document.Id, document.StreamLocation);
				if (string.IsNullOrEmpty(document.StreamLocation))
				{
					throw new DocumentExporterException($"Unsupported MIME type for document: {document.Title}. {document.MimeType}");
				}
				// For channel users, or unknown users with ProcessChannels on, an empty FileName
				// and MimeType are filled from Drive metadata; values already set are kept.
				if (userConfiguration.ObjectType == UserType.Channel || (userConfiguration.ObjectType == UserType.Unknown && userConfiguration.ProcessChannels))
				{
					if (string.IsNullOrEmpty(document.FileName))
					{
						document.FileName = driveFile.OriginalFilename;
					}
					if (string.IsNullOrEmpty(document.MimeType))
					{
						document.MimeType = driveFile.MimeType;
					}
				}
			}
			// Renewed before each non-form download when no token is held or UtcNow has reached
			// TokenExpiry.
			if (string.IsNullOrEmpty(oauthParameters.AccessToken) || DateTime.UtcNow >= oauthParameters.TokenExpiry)
			{
				GoogleTokenHelper googleTokenHelper = new GoogleTokenHelper(_configuration, isBackup ? Direction.Backup : Direction.Import);
				OAuthUtil.GetServiceAccountAccessToken(oauthParameters, googleTokenHelper.OAuth2TokenIssued);
			}
			stream = DownloadDocumentStream(document, byteRangeStart, byteRangeEnd, retryCount, tempPath, options);
		}
		// Runs for forms and files alike once the stream is obtained, adding document.FileSize to
		// the user's size statistics; for forms that size was just set from the stream length.
		ItemResultsHelper.SaveMessageSizeStats(_configuration, userStatistics, new List<IImportMessage>
		{
			new ImportMessageBase
			{
				Guid = "temp",
				MessageSize = document.FileSize
			}
		}, "temp", false);
		return stream;
	}

	private Stream GetFormStream(InternalDocument document, int retryCount)
	{
		Stream stream = null;
		try
		{
			string originalLocation = InternalDocument.GetOriginalLocation(_configuration, document);
			// Responses are exported only when both the export and the import platform are Google;
			// any other pairing exports the form itself.
			stream = ((PlatformHelper.IsGoogleExport(_configuration.MigrationPlatform) && PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport)) ? GoogleFormExporter.ExportFormResponses(_configuration, document, oauthParameters.User, originalLocation) : GoogleFormExporter.ExportForm(_configuration, document, oauthParameters.User, originalLocation));
			document.FileSize = stream.Length;
			return stream;
		}
		catch (Exception ex)
		{
			// A stream obtained before the failure is disposed before the next attempt.
			stream?.Dispose();
			logger.Debug("Unable to get document: {DocumentId}, Message: {ExMessage}", document.Id, ex.Message);
			// retryCount starts at 0 and the exception is rethrown once it exceeds
			// GMailRetryCount: with a count of 3, attempts run at 0 through 4, five in all, before
			// the exception escapes.
			if (retryCount > _configuration.GMailRetryCount)
			{
				throw;
			}
			return GetFormStream(document, ++retryCount);
		}
	}
}
