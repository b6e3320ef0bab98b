/*
 * Sets up co-existence between a batch's Google Workspace domain and its Microsoft 365 tenant in
 * the background, one run per domain pair. Start checks the batch, claims the pair in an in-memory
 * map and stores the first status. A task then runs three PowerShell steps in order, storing each
 * step's status before its script runs. Stop cancels the run, removes the pair from the map and
 * stores Idle itself. Whichever of Stop and the finished run removes the pair from the map writes
 * the final Idle state, so that state is written only once.
 */
using System.Collections.Concurrent;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.PowerShell;
using MelveVia.Migrate.Migration.PowerShell.Scripts;
using NLog;
using ObbeNo.DataAccess.Models.OfficeCoExistence;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.CoExistence;
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.MigrationService.Common;

namespace ObbeNo.MasterService.CoExistence;

/// <summary>
/// The co-existence set-up between a batch's Google Workspace domain and its Microsoft 365 tenant:
/// in the tenant, through the Graph application's certificate, the organization relationships
/// are read, the relationship with the Google domain is created, and the mail contacts (the
/// users' default addresses) are read. The domain pair's state is stored at each step; it is Idle again at the
/// end, dated when every step succeeded.
/// </summary>
public class OfficeCoExistenceService : IOfficeCoExistenceService
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(OfficeCoExistenceService));

    private readonly IConfigurationRepository _configurationRepository;
    private readonly IOfficeCoExistenceRepository _officeCoExistenceRepository;
    private readonly IOfficeCoExistenceUtils _officeCoExistenceUtils;
    private readonly IPowerShellFunctionExecutor _powerShellFunctionExecutor;
    /// <summary>
    /// Maps the co-existence id (built from the export and import domains) to the cancellation
    /// source of its running set-up. TryAdd and TryRemove on this map decide who may start a run
    /// and who writes the final state.
    /// </summary>
    private readonly ConcurrentDictionary<string, CancellationTokenSource> _running = new();

    public OfficeCoExistenceService(IConfigurationRepository configurationRepository, IOfficeCoExistenceRepository officeCoExistenceRepository,
        IOfficeCoExistenceUtils officeCoExistenceUtils, IPowerShellFunctionExecutor powerShellFunctionExecutor)
    {
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _officeCoExistenceRepository = officeCoExistenceRepository ?? throw new ArgumentNullException(nameof(officeCoExistenceRepository));
        _officeCoExistenceUtils = officeCoExistenceUtils ?? throw new ArgumentNullException(nameof(officeCoExistenceUtils));
        _powerShellFunctionExecutor = powerShellFunctionExecutor ?? throw new ArgumentNullException(nameof(powerShellFunctionExecutor));
    }

    /// <summary>
    /// Refused for a batch that is not between Google Workspace and Office 365, and while the
    /// domain pair's set-up runs.
    /// </summary>
    public void Start(StartOfficeCoExistence options)
    {
        ArgumentNullException.ThrowIfNull(options);
        // Load throws an ArgumentException for a batch where co-existence is not available, before
        // anything is stored or claimed.
        var configuration = Load(options.ConfigurationId, out var id);
        var cancellation = new CancellationTokenSource();
        if (!_running.TryAdd(id, cancellation))
        {
            throw new InvalidOperationException($"The co-existence of {id} is being set up already.");
        }

        // The status is stored before the task starts, so a read right after Start sees
        // GettingRelationships. The stored CompletedOn is carried over, so the date of an earlier
        // successful set-up is kept.
        Save(id, OfficeCoExistenceStatus.GettingRelationships, _officeCoExistenceRepository.GetById(id)?.CompletedOn);
        // The task is not awaited. Run catches its own exceptions and stores the outcome.
        _ = Task.Run(() => Run(id, configuration, cancellation.Token));
    }

    public void Stop(StopOfficeCoExistence options)
    {
        ArgumentNullException.ThrowIfNull(options);
        Load(options.ConfigurationId, out var id);
        // Only a running set-up is stopped; a Stop for an idle pair does nothing. Because the
        // entry is removed here, the TryRemove in Run fails, so Run leaves the Idle written by
        // Stop in place.
        if (_running.TryRemove(id, out var cancellation))
        {
            cancellation.Cancel();
            Save(id, OfficeCoExistenceStatus.Idle, _officeCoExistenceRepository.GetById(id)?.CompletedOn);
            Logger.Info("Co-existence of {0} stopped", id);
        }
    }

    private void Run(string id, Configuration configuration, CancellationToken cancellation)
    {
        // Starts as the stored date and is replaced only when all three steps succeed, so a failed
        // run keeps the previous completion date.
        var completedOn = _officeCoExistenceRepository.GetById(id)?.CompletedOn;
        try
        {
            // When the import side is Google, the Microsoft tenant is the export domain and the
            // Graph export credentials are used. Otherwise the tenant is the import domain with
            // the import-side Graph settings.
            var googleImport = configuration.MigrationPlatformImport.IsGoogleImport();
            var organization = googleImport ? configuration.ExportDomain : configuration.ImportDomain;
            var googleDomain = googleImport ? configuration.ImportDomain : configuration.ExportDomain;
            var appId = googleImport ? configuration.MicrosoftGraphClientIdExport : configuration.MicrosoftGraphClientId;
            var certificatePath = googleImport ? configuration.MicrosoftGraphPfxCertificatePathExport : configuration.MicrosoftGraphPfxCertificatePath;
            var password = googleImport ? configuration.MicrosoftGraphPfxCertificatePasswordExport : configuration.MicrosoftGraphPfxCertificatePassword;
            // The scripts receive the certificate file's bytes Base64 encoded rather than its
            // path. A missing file throws here and is handled as a failed run.
            var certificate = Convert.ToBase64String(File.ReadAllBytes(certificatePath));

            // Each step throws when its script fails, so a failed read of the relationships stops
            // the run before a relationship is created.
            Step(id, OfficeCoExistenceStatus.GettingRelationships, cancellation,
                PowerShellFunctions.Contexts.CoExistenceGetRelationships(nameof(OfficeCoExistenceStatus.GettingRelationships), certificate, appId, organization, password));
            Step(id, OfficeCoExistenceStatus.CreatingRelationship, cancellation,
                PowerShellFunctions.Contexts.CoExistenceCreateRelationship(nameof(OfficeCoExistenceStatus.CreatingRelationship), certificate, appId, organization, password, googleDomain, googleDomain));

            var contacts = Step(id, OfficeCoExistenceStatus.GettingMailContacts, cancellation,
                PowerShellFunctions.Contexts.CoExistenceGetMailContacts(nameof(OfficeCoExistenceStatus.GettingMailContacts), certificate, appId, organization, password));
            // Reached only when all three steps have succeeded.
            completedOn = DateTime.UtcNow;
            Logger.Info("Co-existence of {0} set up: {1} mail contacts", id, contacts.Result.Count);
        }
        catch (OperationCanceledException)
        {
            // Returns without storing a status, because Stop has already removed the entry and
            // stored Idle.
            return;
        }
        catch (Exception ex)
        {
            // Any other failure, such as a script error or an unreadable certificate, is logged.
            // The run then falls through to store Idle with the earlier completion date.
            Logger.Error(ex, "Co-existence of {0} failed", id);
        }

        // Succeeds only when Stop has not removed the entry first, so the final Idle is written
        // once.
        if (_running.TryRemove(id, out _))
        {
            Save(id, OfficeCoExistenceStatus.Idle, completedOn);
        }
    }

    /// <summary>
    /// Cancellation is checked before and after the script, not during it, because the executor is
    /// not given the token. A script that is already running finishes before a Stop takes effect
    /// here. A failed result becomes an exception whose message joins the script's errors by line;
    /// null errors give an empty message.
    /// </summary>
    private PowerShellFunctionResult Step(string id, OfficeCoExistenceStatus status, CancellationToken cancellation, PowerShellFunctionContext context)
    {
        cancellation.ThrowIfCancellationRequested();
        Save(id, status, _officeCoExistenceRepository.GetById(id)?.CompletedOn);
        var result = _powerShellFunctionExecutor.Execute(context);
        cancellation.ThrowIfCancellationRequested();
        return result.Success ? result : throw new InvalidOperationException(string.Join(Environment.NewLine, result.Errors ?? []));
    }

    private Configuration Load(Guid configurationId, out string id)
    {
        // Reads the stored configuration entry of the batch, which is then deserialized into the
        // engine's Configuration.
        var entry = ConfigurationFileWriter.GetConfiguration(_configurationRepository, configurationId.ToString(), out _);
        var configuration = ConfigurationUtils.DeserializeConfiguration(entry.Configuration, configurationId, false);
        if (!_officeCoExistenceUtils.CoExistenceAvailable(configuration))
        {
            throw new ArgumentException($"The batch {configurationId} is not between Google Workspace and Office 365.", nameof(configurationId));
        }

        // The id depends only on the two domains, so batches with the same domain pair share one
        // id, one map entry and one stored state.
        id = _officeCoExistenceUtils.BuildCoExistenceId(configuration.ExportDomain, configuration.ImportDomain);
        return configuration;
    }

    /// <summary>
    /// Every save writes a whole entry, so callers pass CompletedOn explicitly; passing null would
    /// clear a stored completion date.
    /// </summary>
    private void Save(string id, OfficeCoExistenceStatus status, DateTime? completedOn) =>
        _officeCoExistenceRepository.Save(new OfficeCoExistenceEntry { Id = id, Status = status, CompletedOn = completedOn });
}
