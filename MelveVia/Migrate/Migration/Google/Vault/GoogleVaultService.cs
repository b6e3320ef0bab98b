/*
 * Wraps a Google Vault v1 client that is bound to one account and used to create, close and delete
 * matters, mail holds and exports. The constructor builds the client once through
 * GoogleServiceFactory, and every call afterwards shares it and the configuration. Each public
 * method rejects empty or null arguments before any network call, builds the Vault request object,
 * runs it through ExecuteWithRetry, and on failure logs a warning and rethrows. CreateExport turns
 * a VaultExportSearchQuery into a Vault Query and adds corpus-specific options from the two
 * private helpers.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Requests;
using Google.Apis.Vault.v1;
using Google.Apis.Vault.v1.Data;
using NLog;

namespace MelveVia.Migrate.Migration.Google.Vault;

using Export = global::Google.Apis.Vault.v1.Data.Export;

public class GoogleVaultService : IGoogleVaultService
{
    /// <summary>
    /// Built once in the constructor and never replaced, so every request from this instance uses
    /// the same account and mode.
    /// </summary>
    private readonly VaultService _vaultService;
    private readonly Core.Configuration _configuration;
    private static readonly NLog.Logger Log = LogManager.GetLogger("GoogleVaultService");

    /// <summary>
    /// The email and isExport flag go straight to the factory, which decides how the client is
    /// authorised. A null configuration or an empty email throws before the factory is created.
    /// </summary>
    public GoogleVaultService(Core.Configuration configuration, string email, bool isExport)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsEmpty(email, nameof(email));

        _configuration = configuration;
        var factory = new GoogleServiceFactory(configuration);
        _vaultService = factory.Vault(email, isExport);
    }


    #region Public Methods
    public void TestConnection()
    {
        // Listing matters is used only as a probe; the result is discarded and any failure
        // propagates to the caller.
        _vaultService.Matters.List().ExecuteWithRetry(_configuration);
    }

    /// <summary>
    /// Both name and description must be non-empty; an empty description throws here rather than
    /// being sent to Vault.
    /// </summary>
    public Matter CreateMatter(string name, string description)
    {
        ThrowIf.Argument.IsEmpty(name, nameof(name));
        ThrowIf.Argument.IsEmpty(description, nameof(description));

        var req = new Matter
        {
            Name = name,
            Description = description
        };

        try
        {
            // Every Vault call goes through ExecuteWithRetry with the shared configuration; the
            // catch blocks log and rethrow, so callers still see the failure.
            return _vaultService.Matters.Create(req).ExecuteWithRetry(_configuration);
        }
        catch (Exception ex)
        {
            // The exception is passed as a message argument, so it is rendered into the text
            // through the {Ex} placeholder rather than logged as the exception parameter.
            Log.Warn("Failed to Create Matter {Name}. {Ex}", name, ex);
            throw;
        }
    }

    public Matter CloseMatter(string matterId)
    {
        ThrowIf.Argument.IsEmpty(matterId, nameof(matterId));

        var req = new CloseMatterRequest();
        try
        {
            // The close call returns a wrapper response, and only its Matter is passed back.
            return _vaultService.Matters.Close(req, matterId).ExecuteWithRetry(_configuration).Matter;
        }
        catch (Exception ex)
        {
            Log.Warn("Failed to Close Matter {MatterId}. {Ex}", matterId, ex);
            throw;
        }
    }

    /// <summary>
    /// The deleted Matter returned by the API is handed back unchanged.
    /// </summary>
    public Matter DeleteMatter(string matterId)
    {
        ThrowIf.Argument.IsEmpty(matterId, nameof(matterId));

        try
        {
            return _vaultService.Matters.Delete(matterId).ExecuteWithRetry(_configuration);
        }
        catch (Exception ex)
        {
            Log.Warn("Failed to Delete Matter {MatterId}. {Ex}", matterId, ex);
            throw;
        }
    }

    /// <summary>
    /// Start and end dates become offset times on the held mail query. The request manager passes
    /// UtcNow when either date is missing, which can give a zero-length window.
    /// </summary>
    public Hold CreateMailHold(string matterId, string account, string name, string corpus, string term, DateTime startDate, DateTime endDate)
    {
        ThrowIf.Argument.IsEmpty(matterId, nameof(matterId));
        ThrowIf.Argument.IsEmpty(account, nameof(account));
        ThrowIf.Argument.IsEmpty(name, nameof(name));
        ThrowIf.Argument.IsEmpty(corpus, nameof(corpus));

        // The term may be empty, since only matterId, account, name and corpus are checked.
        var mailQuery = new HeldMailQuery
        {
            Terms = term,
            StartTimeDateTimeOffset = startDate,
            EndTimeDateTimeOffset = endDate
        };

        // Each hold covers exactly one account, identified by the account argument.
        var holdParams = new Hold
        {
            Name = name,
            Corpus = corpus,
            Accounts = new List<HeldAccount> { new HeldAccount { AccountId = account } },
            Query = new CorpusQuery { MailQuery = mailQuery }
        };

        try
        {
            return _vaultService.Matters.Holds.Create(holdParams, matterId).ExecuteWithRetry(_configuration);
        }
        catch (Exception ex)
        {
            Log.Warn("Failed to Create Matter Hold: {MatterId}. {Ex}", matterId, ex);
            throw;
        }
    }
    
    public void DeleteHold(string matterId, string holdId)
    {
        ThrowIf.Argument.IsEmpty(matterId, nameof(matterId));
        ThrowIf.Argument.IsEmpty(holdId, nameof(holdId));

        try
        {
            _vaultService.Matters.Holds.Delete(matterId, holdId).ExecuteWithRetry(_configuration);
        }
        catch (Exception ex)
        {
            Log.Warn("Failed to Delete Matter Hold: {MatterId} {HoldId}. {Ex}", matterId, holdId, ex);
            throw;
        }
    }

    /// <summary>
    /// Only the new export's Id is returned, so callers need GetExport to see its status or files.
    /// </summary>
    public string CreateExport(string matterId, VaultExportSearchQuery vaultExportSearchQuery)
    {
        ThrowIf.Argument.IsEmpty(matterId, nameof(matterId));
        ThrowIf.Argument.IsNull(vaultExportSearchQuery, nameof(vaultExportSearchQuery));

        // The search is limited to the single email in Account, and the start, end and time zone
        // fields are copied as given.
        var query = new Query
        {
            Corpus = vaultExportSearchQuery.Corpus,
            DataScope = vaultExportSearchQuery.DataScope,
            SearchMethod = vaultExportSearchQuery.SearchMethod,
            AccountInfo = new global::Google.Apis.Vault.v1.Data.AccountInfo { Emails = new List<string> { vaultExportSearchQuery.Account } },
            Terms = vaultExportSearchQuery.SearchTerm,
            StartTimeDateTimeOffset = vaultExportSearchQuery.StartDate,
            EndTimeDateTimeOffset = vaultExportSearchQuery.EndDate,
            TimeZone = vaultExportSearchQuery.TimeZone
        };
        // This mutates the query in place and must run before the export object captures it.
        ConfigureCorpusOptions(query);

        // The name joins account, corpus and DateCreated as a 14-digit yyyyMMddHHmmss stamp with
        // hyphens, so two exports for the same account and corpus created in the same second get
        // the same name.
        var export = new Export
        {
            Name = $"{vaultExportSearchQuery.Account}-{vaultExportSearchQuery.Corpus}-{vaultExportSearchQuery.DateCreated:yyyyMMddHHmmss}",
            Query = query,
            ExportOptions = ConfigureCorpusOptionsForExport(vaultExportSearchQuery)
        };

        try
        {
            return _vaultService.Matters.Exports.Create(export, matterId).ExecuteWithRetry(_configuration).Id;
        }
        catch (Exception ex)
        {
            Log.Warn("Failed to Create Export {MatterId}. {Ex}", matterId, ex);
            throw;
        }
    }

    /// <summary>
    /// Returns the Export resource exactly as Vault reports it at the time of the call.
    /// </summary>
    public Export GetExport(string matterId, string exportId)
    {
        ThrowIf.Argument.IsEmpty(matterId, nameof(matterId));
        ThrowIf.Argument.IsEmpty(exportId, nameof(exportId));

        try
        {
            return _vaultService.Matters.Exports.Get(matterId, exportId).ExecuteWithRetry(_configuration);
        }
        catch (Exception ex)
        {
            Log.Warn("Failed to Get Export {MatterId} {ExportId}. {Ex}", matterId, exportId, ex);
            throw;
        }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// The match is case-sensitive, so "mail" or "Drive" gets no options here.
    /// </summary>
    private void ConfigureCorpusOptions(Query query)
    {
        // Corpus values other than "MAIL" and "DRIVE" leave the query without corpus-specific
        // options.
        switch (query.Corpus)
        {
            case "MAIL":
                // Drafts are explicitly kept in mail results.
                query.MailOptions = new MailOptions { ExcludeDrafts = false };
                break;
            case "DRIVE":
                // An empty DriveOptions object is attached, leaving every drive setting at the API
                // default.
                query.DriveOptions = new DriveOptions();
                break;
        }
    }
    
    /// <summary>
    /// Uses the same case-sensitive corpus strings as ConfigureCorpusOptions, so the two helpers
    /// always agree on which corpus is mail or drive.
    /// </summary>
    private ExportOptions ConfigureCorpusOptionsForExport(VaultExportSearchQuery googleVaultSearchQuery)
    {
        // Mail exports are MBOX and include confidential-mode content; drive exports include
        // access info; any other corpus gets default options.
        return googleVaultSearchQuery.Corpus switch
        {
            "MAIL" => new ExportOptions()
            {
                MailOptions = new MailExportOptions()
                {
                    ExportFormat = "MBOX", 
                    ShowConfidentialModeContent = true, 
                    UseNewExport = true
                }
            },
            "DRIVE" => new ExportOptions()
            {
                DriveOptions = new DriveExportOptions() { IncludeAccessInfo = true },
            },
            _ => new ExportOptions()
        };
    }

    /// <summary>
    /// This method is public despite its region, and the request manager calls it through the
    /// service interface. It follows the same validate, log and rethrow pattern as the others.
    /// </summary>
    public void DeleteExport(string matterId, string exportId)
    {
        ThrowIf.Argument.IsEmpty(matterId, nameof(matterId));
        ThrowIf.Argument.IsEmpty(exportId, nameof(exportId));

        try
        {
            // The delete response is discarded; success is shown only by the absence of an
            // exception.
            _vaultService.Matters.Exports.Delete(matterId, exportId).ExecuteWithRetry(_configuration);
        }
        catch (Exception ex)
        {
            Log.Warn("Failed to Delete Export {MatterId} {ExportId}. {Ex}", matterId, exportId, ex);
            throw;
        }
    }
    #endregion
}
