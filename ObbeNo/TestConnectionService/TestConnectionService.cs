using System.Collections.Concurrent;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.TestConnection;
using NLog;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.TestConnectionService;

/// <summary>
/// Tests a customer's platform connection in the background: the connection must be the
/// customer's, and no other connection of the customer may name the same platform and domain (a
/// collision). The test's results are read by its task id until it completes; a stopped test
/// completes as failed. The platform's own servers are not contacted.
/// </summary>
public class TestConnectionService : ITestConnectionService
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(TestConnectionService));

    private readonly IPlatformConnectionRepository _platformConnectionRepository;
    private readonly IConfigurationRepository _configurationRepository;
    private readonly ConcurrentDictionary<string, TestRun> _tests = new(StringComparer.OrdinalIgnoreCase);

    public TestConnectionService(IPlatformConnectionRepository platformConnectionRepository, IConfigurationRepository configurationRepository)
    {
        _platformConnectionRepository = platformConnectionRepository ?? throw new ArgumentNullException(nameof(platformConnectionRepository));
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
    }

    public Task<TestStartModel> StartTest(TestConnectionRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        var taskId = Guid.NewGuid().ToString();
        var test = new TestRun(request.TestType);
        _tests[taskId] = test;
        _ = Task.Run(() => Run(test, request));
        return Task.FromResult(new TestStartModel { TaskId = taskId });
    }

    public Task<ConnectionTestResultModel> GetProgress(TestConnectionProgressRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        return Task.FromResult(_tests.TryGetValue(request.TaskId ?? string.Empty, out var test)
            ? test.GetResult()
            : new ConnectionTestResultModel { TestNotFound = true, Completed = true, Status = new Status(false, "The test was not found."), Results = new List<TestResultModel>() });
    }

    public Task Stop(TestConnectionStopRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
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
        if (connection == null || (customerId != Guid.Empty && connection.CustomerId != customerId))
        {
            results.Add(new TestResultModel { Id = 1, Name = "Connection", Status = TestConnectionStatus.Failed, Message = "The connection was not found." });
            return results;
        }

        results.Add(new TestResultModel { Id = 1, Name = "Connection", Status = TestConnectionStatus.Success, Message = connection.Name });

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
            if (connectionId == 0 && request.ConfigurationId != Guid.Empty)
            {
                var configuration = _configurationRepository.GetById(request.ConfigurationId);
                connectionId = (request.TestType == TestConnnectionType.Source ? configuration?.SourceConnectionId : configuration?.DestinationConnectionId) ?? 0;
            }

            var connection = _platformConnectionRepository.GetById(connectionId);
            var customerId = request.CustomerId != Guid.Empty ? request.CustomerId : connection?.CustomerId ?? Guid.Empty;
            var customerConnections = connection == null ? Enumerable.Empty<PlatformConnectionEntry>() : _platformConnectionRepository.GetByCustomerId(connection.CustomerId);
            foreach (var result in Check(connection, customerId, customerConnections))
            {
                test.Cancellation.Token.ThrowIfCancellationRequested();
                test.Add(result);
            }

            test.Complete(test.Failed ? new Status(false, "The connection test failed.") : new Status(true));
        }
        catch (OperationCanceledException)
        {
            test.Complete(new Status(false, "The connection test was stopped."));
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "The connection test failed");
            test.Complete(new Status(false, ex.Message));
        }
    }

    private sealed class TestRun
    {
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
                _status = status;
                _completed = true;
            }
        }

        public ConnectionTestResultModel GetResult()
        {
            lock (_gate)
            {
                return new ConnectionTestResultModel { TestConnectionType = _type, Completed = _completed, Status = _status, Results = _results.ToList() };
            }
        }
    }
}
