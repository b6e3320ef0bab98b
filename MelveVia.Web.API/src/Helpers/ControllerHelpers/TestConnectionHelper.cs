/*
 * Bridges the web API's connection-test endpoints to a gRPC test-connection client: it starts a
 * test for a platform connection, stops it, and polls its progress. Each call turns the controller
 * request into a gRPC request stamped with the current user's customer id, user id, IP address,
 * user agent and session id. These are read from the user info provider at call time. Start hands
 * back the service's task id as the test id, and Stop and GetProgress send that id back as the
 * task id, so callers start a test first and then use the returned id. Failures are logged and
 * rethrown unchanged.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.TestConnection;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Migrate.Common;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using Microsoft.Extensions.Logging;
using ObbeNo.Common.User;

namespace MelveVia.Web.API.Helpers.ControllerHelpers
{
    /// <summary>
    /// One gRPC client is built at construction and reused for every call made through this
    /// instance.
    /// </summary>
    public class TestConnectionHelper : HelperInterfaces.ITestConnectionHelper
    {
        private readonly ILogger<TestConnectionHelper> _logger;
        private readonly ITestConnectionService _grpcTestConnectionService;
        private readonly IUserInfoProvider _userInfoProvider;

        public TestConnectionHelper(
            ILogger<TestConnectionHelper> logger,
            IGrpcClientsFactory grpcClientsFactory,
            IUserInfoProvider userInfoProvider)
        {
            // The factory is used only here in the constructor to build the client, so it is
            // checked rather than stored.
            ThrowIf.Argument.IsNull(grpcClientsFactory, nameof(grpcClientsFactory));

            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
            // The client is built once and kept for the helper's lifetime; Start, Stop and
            // GetProgress all go through it.
            _grpcTestConnectionService = grpcClientsFactory.BuildTestConnectionClientService();
        }

        /// <summary>
        /// Starts a new connection collision test
        /// </summary>
        /// <param name="request"> request from controller </param>
        /// <returns>Start test result</returns>
        public async Task<StartTestConnectionResponse> Start(StartTestConnectionRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));

            try
            {
                _logger.LogTrace("Start connection collision test for sourceId: {sourceId}", request.ConnectionId);
                // The request's ConnectionId becomes the platform connection id of the gRPC
                // request, sent together with the requested test type.
                var startTestModel = await _grpcTestConnectionService.StartTest(BuildTestConnectionRequest(request.ConnectionId, request.TestConnectionType));
                _logger.LogTrace("Started connection collision test for sourceId: {sourceId}, TestId: {testId}", request.ConnectionId, startTestModel.TaskId);

                // TestId is the service's TaskId, which is the value callers later pass to Stop
                // and GetProgress.
                return new StartTestConnectionResponse
                {
                    TestId = startTestModel.TaskId
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Fail to start connection collision test for sourceId {sourceId}.", request.ConnectionId);
                // A bare throw rethrows the original exception with its stack trace, so the caller
                // sees the gRPC failure itself once it has been logged.
                throw;
            }
        }

        /// <summary>
        /// Stops started ongoing test connection
        /// </summary>
        /// <param name="request">request from controller</param>
        /// <returns>Task</returns>
        public async Task Stop(StopTestConnectionRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));

            try
            {
                _logger.LogTrace("Stop connection collision test for TestId: {testId}", request.TestId);
                // The stop request carries only the test id plus the caller's identity fields; no
                // connection id or test type is sent.
                await _grpcTestConnectionService.Stop(BuildTestConnectionStopRequest(request.TestId));
                _logger.LogTrace("Stop connection collision test for TestId: {testId}", request.TestId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Fail to stop connection collision test for TestId {testId}.", request.TestId);
                throw;
            }
        }

        /// <summary>
        /// Retrieves the progress of existing connection collision test
        /// </summary>
        /// <param name="testId">test id</param>
        /// <returns>Progress of  test connection</returns>
        public async Task<ConnectionTestResultResponse> GetProgress(string testId)
        {
            // The id is validated before any gRPC request is built.
            ThrowIf.Argument.IsEmpty(testId, nameof(testId));

            try
            {
                // The service model is copied into response DTOs field by field, and ToList
                // materializes the results so the response holds a plain list rather than a
                // deferred query.
                var connectionModel = await _grpcTestConnectionService.GetProgress(BuildTestConnectionProgressRequest(testId));
                return new ConnectionTestResultResponse()
                {
                    TestConnectionType = connectionModel.TestConnectionType,
                    TestNotFound = connectionModel.TestNotFound,
                    Completed = connectionModel.Completed,
                    Results = connectionModel.Results.Select(e => new TestResultDto
                    {
                        Name = e.Name,
                        Status = e.Status,
                        Message = e.Message,
                        ExtraInformation = e.ExtraInformation != null ? new TestResultExtraInformationDto
                        {
                            Domain = e.ExtraInformation.Domain,
                            InformationType = e.ExtraInformation.InformationType
                        } : null
                    }).ToList()
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Fail to retrieve result of test connection {testId}.", testId);
                throw;
            }
        }

        /// <summary>
        /// Each Build method reads CurrentUser afresh, so the identity fields reflect the user of
        /// the current call, not the user at construction time.
        /// </summary>
        private TestConnectionRequest BuildTestConnectionRequest(int platformConnectionId, TestConnnectionType type)
        {
            return new TestConnectionRequest
            {
                CustomerId = _userInfoProvider.CurrentUser.CustomerId,
                PlatformConnectionId = platformConnectionId,
                IpAddress = _userInfoProvider.CurrentUser.UserContext.IpAddress,
                UserId = _userInfoProvider.CurrentUser.UserId,
                UserAgent = _userInfoProvider.CurrentUser.UserContext.UserAgent,
                SessionId = _userInfoProvider.CurrentUser.UserContext.SessionId,
                TestType = type
            };
        }

        /// <summary>
        /// Carries the same identity fields as the start request, but with the test id as TaskId
        /// and no connection id or test type.
        /// </summary>
        private TestConnectionStopRequest BuildTestConnectionStopRequest(string testId)
        {
            return new TestConnectionStopRequest
            {
                TaskId = testId,
                CustomerId = _userInfoProvider.CurrentUser.CustomerId,
                IpAddress = _userInfoProvider.CurrentUser.UserContext.IpAddress,
                UserId = _userInfoProvider.CurrentUser.UserId,
                UserAgent = _userInfoProvider.CurrentUser.UserContext.UserAgent,
                SessionId = _userInfoProvider.CurrentUser.UserContext.SessionId
            };
        }

        /// <summary>
        /// Has the same shape as the stop request; only the request type differs.
        /// </summary>
        private TestConnectionProgressRequest BuildTestConnectionProgressRequest(string testId)
        {
            return new TestConnectionProgressRequest
            {
                TaskId = testId,
                CustomerId = _userInfoProvider.CurrentUser.CustomerId,
                IpAddress = _userInfoProvider.CurrentUser.UserContext.IpAddress,
                UserId = _userInfoProvider.CurrentUser.UserId,
                UserAgent = _userInfoProvider.CurrentUser.UserContext.UserAgent,
                SessionId = _userInfoProvider.CurrentUser.UserContext.SessionId
            };
        }
    }
}
