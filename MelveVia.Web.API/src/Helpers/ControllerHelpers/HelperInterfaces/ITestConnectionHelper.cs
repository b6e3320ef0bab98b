/*
 * Declares the steps of a connection test: Start begins a test, Stop ends one by request, and
 * GetProgress reads its result by a test id string.
 */
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;

public interface ITestConnectionHelper
{
    Task<StartTestConnectionResponse> Start(StartTestConnectionRequest request);
    Task Stop(StopTestConnectionRequest request);
    Task<ConnectionTestResultResponse> GetProgress(string testId);
}
