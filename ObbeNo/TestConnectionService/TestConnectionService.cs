/*
 * Runs connection tests in the background and lets callers poll or stop them by a task id.
 * StartTest registers a TestRun under a new GUID and starts Run on the thread pool without
 * waiting, so the caller gets the id at once. GetProgress and Stop later find that same TestRun in
 * the shared dictionary. Run resolves the connection and adds the ownership and collision results
 * from Check. It adds the platform's own test from TestPlatform only when no result failed, then
 * marks the run complete. TestRun locks its state, since Run writes to it while GetProgress reads
 * it from other threads.
 */
using System.Collections.Concurrent;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.TestConnection;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Dropbox.Export;
using MelveVia.Migrate.Migration.ExchangeWS;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Imap;
using MelveVia.Migrate.Migration.Notes;
using MelveVia.Migrate.Migration.Oracle.Communications;
using NLog;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Interfaces;

namespace ObbeNo.TestConnectionService;

/// <summary>
/// Tests a customer's platform connection in the background: the connection must be the
/// customer's, and no other connection of the customer may name the same platform and domain (a
/// collision), and the platform's own connection test must pass against its server. The test's
/// results are read by its task id until it completes; a stopped test completes as failed.
/// </summary>
public class TestConnectionService : ITestConnectionService
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(TestConnectionService));

    private readonly IPlatformConnectionRepository _platformConnectionRepository;
    private readonly IConfigurationRepository _configurationRepository;
    private readonly IConnectionConfigurationHelper _connectionConfigurationHelper;
    private readonly IRepositoryFactory _repositoryFactory;
    /// <summary>
    /// Keys are compared without case, so a task id sent back in upper case still finds the
    /// lower-case GUID string that StartTest stored.
    /// </summary>
    private readonly ConcurrentDictionary<string, TestRun> _tests = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Every dependency is required; a null one throws here at construction rather than later
    /// inside a background run.
    /// </summary>
    public TestConnectionService(IPlatformConnectionRepository platformConnectionRepository, IConfigurationRepository configurationRepository,
        IConnectionConfigurationHelper connectionConfigurationHelper, IRepositoryFactory repositoryFactory)
    {
        _platformConnectionRepository = platformConnectionRepository ?? throw new ArgumentNullException(nameof(platformConnectionRepository));
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _connectionConfigurationHelper = connectionConfigurationHelper ?? throw new ArgumentNullException(nameof(connectionConfigurationHelper));
        _repositoryFactory = repositoryFactory ?? throw new ArgumentNullException(nameof(repositoryFactory));
    }

    public Task<TestStartModel> StartTest(TestConnectionRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        var taskId = Guid.NewGuid().ToString();
        var test = new TestRun(request.TestType);
        // Registered before the run starts, so a GetProgress or Stop call made right after
        // StartTest returns already finds it.
        _tests[taskId] = test;
        // The run is not awaited, so StartTest returns before any check runs. Run catches every
        // exception into the TestRun's status, so none is left on the discarded task.
        _ = Task.Run(() => Run(test, request));
        return Task.FromResult(new TestStartModel { TaskId = taskId });
    }

    public Task<ConnectionTestResultModel> GetProgress(TestConnectionProgressRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Ids are only ever stored from Guid.NewGuid, so a null id, looked up as an empty string,
        // always gets the not-found answer. That answer is marked completed, so a caller that
        // polls until completion still stops.
        return Task.FromResult(_tests.TryGetValue(request.TaskId ?? string.Empty, out var test)
            ? test.GetResult()
            : new ConnectionTestResultModel { TestNotFound = true, Completed = true, Status = new Status(false, "The test was not found."), Results = new List<TestResultModel>() });
    }

    public Task Stop(TestConnectionStopRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        // An unknown id is ignored. Cancelling only sets the token; Run notices it at its next
        // check, and the test then completes as stopped.
        if (_tests.TryGetValue(request.TaskId ?? string.Empty, out var test))
        {
            test.Cancellation.Cancel();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// The checks of one connection against the customer's connections, in order; the second runs
    /// only when the first passed.
    /// </summary>
    public static List<TestResultModel> Check(PlatformConnectionEntry connection, Guid customerId, IEnumerable<PlatformConnectionEntry> customerConnections)
    {
        var results = new List<TestResultModel>();
        // An empty customerId skips the ownership check, so any connection that was found passes.
        if (connection == null || (customerId != Guid.Empty && connection.CustomerId != customerId))
        {
            results.Add(new TestResultModel { Id = 1, Name = "Connection", Status = TestConnectionStatus.Failed, Message = "The connection was not found." });
            return results;
        }

        results.Add(new TestResultModel { Id = 1, Name = "Connection", Status = TestConnectionStatus.Success, Message = connection.Name });

        // Collisions are only looked for when the connection has a domain, and the connection
        // itself is left out by its Id. For example, two connections of one platform with domains
        // "Mail.Test" and "mail.test" collide, since domains compare without case. A collision is
        // only a warning, so it never makes the run fail.
        var collisions = customerConnections
            .Where(c => c.Id != connection.Id && c.Platform == connection.Platform && !string.IsNullOrEmpty(connection.Domain)
                        && string.Equals(c.Domain, connection.Domain, StringComparison.OrdinalIgnoreCase))
            .Select(c => c.Name)
            .ToList();
        results.Add(new TestResultModel
        {
            Id = 2,
            Name = "Collision",
            Status = collisions.Count == 0 ? TestConnectionStatus.Success : TestConnectionStatus.Warning,
            Message = collisions.Count == 0 ? string.Empty : "Other connections use the same domain: " + string.Join(", ", collisions),
            ExtraInformation = new TestExtraInformationModel { Domain = connection.Domain }
        });
        return results;
    }

    private void Run(TestRun test, TestConnectionRequest request)
    {
        try
        {
            var connectionId = request.PlatformConnectionId;
            // A connection id of 0 together with a configuration id points the test at a batch
            // configuration instead. A Source test takes that configuration's source connection
            // and any other test type its destination connection; a missing configuration or
            // connection id leaves 0.
            if (connectionId == 0 && request.ConfigurationId != Guid.Empty)
            {
                var configuration = _configurationRepository.GetById(request.ConfigurationId);
                connectionId = (request.TestType == TestConnnectionType.Source ? configuration?.SourceConnectionId : configuration?.DestinationConnectionId) ?? 0;
            }

            var connection = _platformConnectionRepository.GetById(connectionId);
            // Without a customer in the request, the connection's own customer is used, so only a
            // customer id given in the request can fail the ownership check in Check.
            var customerId = request.CustomerId != Guid.Empty ? request.CustomerId : connection?.CustomerId ?? Guid.Empty;
            // The collision candidates come from the connection's own customer even when the
            // request named another; in that case Check fails first and never reads them.
            var customerConnections = connection == null ? Enumerable.Empty<PlatformConnectionEntry>() : _platformConnectionRepository.GetByCustomerId(connection.CustomerId);
            foreach (var result in Check(connection, customerId, customerConnections))
            {
                // The token is checked before each Check result is added, so a stop that arrives
                // before this point leaves no results. TestPlatform does not read the token.
                test.Cancellation.Token.ThrowIfCancellationRequested();
                test.Add(result);
            }

            // Failed is true only for a result with Failed status. A null connection always yields
            // such a result, so connection is non-null whenever this branch runs.
            if (!test.Failed)
            {
                test.Add(TestPlatform(connection!));
            }

            // Failed is read again after the platform result is added, so a failed platform test
            // makes the whole run fail.
            test.Complete(test.Failed ? new Status(false, "The connection test failed.") : new Status(true));
        }
        catch (OperationCanceledException)
        {
            // Results added before the stop are kept, and the run reports completed with a failed
            // status.
            test.Complete(new Status(false, "The connection test was stopped."));
        }
        catch (Exception ex)
        {
            // Any other exception, such as one from a repository, completes the run as failed with
            // the exception's message, so pollers still see it completed.
            Logger.Error(ex, "The connection test failed");
            test.Complete(new Status(false, ex.Message));
        }
    }

    /// <summary>
    /// The connection's settings tested by its platform's own test, as a run would use them.
    /// </summary>
    private TestResultModel TestPlatform(PlatformConnectionEntry connection)
    {
        // The result starts as Success, and platforms whose test returns nothing keep an empty
        // message. Any exception from the configuration lookup or from the platform test turns it
        // into Failed with the innermost exception's message.
        var result = new TestResultModel { Id = 3, Name = "Platform", Status = TestConnectionStatus.Success, Message = string.Empty };
        try
        {
            var configuration = _connectionConfigurationHelper.GetConnectionConfiguration(connection.Id, connection.CustomerId);
            // This check comes after the configuration lookup, so a connection that is not a
            // source still fails when its configuration cannot be built. Otherwise it only gets a
            // warning, with its platform number read as an import platform.
            if (connection.ConnectionType != PlatformConnectionType.Source)
            {
                result.Status = TestConnectionStatus.Warning;
                result.Message = $"The platform {(MigrationPlatformImport)connection.Platform} has no connection test of its own.";
                return result;
            }

            // The Imap and Oracle Communications tests return messages, which are joined into the
            // result. The Exchange-family, Google Vault, Dropbox and Notes tests report only by
            // throwing.
            switch (configuration.MigrationPlatform)
            {
                case MigrationPlatformExport.Imap:
                    // The connection holds the test user's sign-in, no administrator's.
                    configuration.ImapAuthentication = ImapAuthentication.UserCredentials;
                    result.Message = string.Join(", ", new ImapUserExporter(configuration).TestConnection());
                    break;
                case MigrationPlatformExport.Exchange2007 or MigrationPlatformExport.Exchange2010 or MigrationPlatformExport.Exchange2013
                    or MigrationPlatformExport.Exchange2016 or MigrationPlatformExport.Exchange2019 or MigrationPlatformExport.ExchangeOnlineArchive
                    or MigrationPlatformExport.Office365 or MigrationPlatformExport.HostedExchange:
                    new ExchangeWsUserExporter(configuration).TestConnection();
                    break;
                case MigrationPlatformExport.GoogleVault:
                    new GoogleVaultUserExporter(configuration).TestConnection();
                    break;
                case MigrationPlatformExport.Dropbox:
                    new DropboxUserExporter(configuration, _repositoryFactory).TestConnection();
                    break;
                case MigrationPlatformExport.LotusNotes:
                    new NotesUserExporter(configuration).TestConnection();
                    break;
                case MigrationPlatformExport.OracleCommunications:
                    result.Message = string.Join(", ", new OracleCommunicationsUserExporter(configuration).TestConnection());
                    break;
                default:
                    result.Status = TestConnectionStatus.Warning;
                    result.Message = $"The platform {configuration.MigrationPlatform} has no connection test of its own.";
                    break;
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "The platform test of connection {0} failed", connection.Id);
            result.Status = TestConnectionStatus.Failed;
            result.Message = ex.GetBaseException().Message;
        }

        return result;
    }

    private sealed class TestRun
    {
        /// <summary>
        /// _gate guards the results, the status and the completed flag, because Run writes them on
        /// a pool thread while GetProgress reads them.
        /// </summary>
        private readonly object _gate = new();
        private readonly List<TestResultModel> _results = new();
        private readonly TestConnnectionType _type;
        private Status _status = new();
        private bool _completed;

        public TestRun(TestConnnectionType type)
        {
            _type = type;
        }

        public CancellationTokenSource Cancellation { get; } = new();

        public bool Failed
        {
            get
            {
                lock (_gate)
                {
                    return _results.Any(r => r.Status == TestConnectionStatus.Failed);
                }
            }
        }

        public void Add(TestResultModel result)
        {
            lock (_gate)
            {
                _results.Add(result);
            }
        }

        public void Complete(Status status)
        {
            lock (_gate)
            {
                // The status and the completed flag are set together under the lock, so a reader
                // never sees the run completed without its final status.
                _status = status;
                _completed = true;
            }
        }

        public ConnectionTestResultModel GetResult()
        {
            lock (_gate)
            {
                // The results list is copied, so the returned model does not change when Run adds
                // results later.
                return new ConnectionTestResultModel { TestConnectionType = _type, Completed = _completed, Status = _status, Results = _results.ToList() };
            }
        }
    }
}
