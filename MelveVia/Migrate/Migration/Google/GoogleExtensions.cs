/*
 * Adds retrying execution to Google API client requests. The generic ExecuteWithRetry builds a
 * RetryExecuterBase from the configuration's retry settings. When trace logging is on, it attaches
 * logging handlers to the request. It then runs req.Execute inside the retry executer. The
 * PermissionList overload calls the generic one once per page, following NextPageToken on the same
 * request and merging every page's items into one list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Migration.Core;
using Google;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Requests;
using NLog;
using IO = System.IO;

namespace MelveVia.Migrate.Migration.Google;

public static class GoogleExtensions
{
    private static readonly ILogger _logger = LogManager.GetLogger(nameof(GoogleExtensions));

    public static ConcurrentDictionary<string, long> ApiStats { get; set; } = new ConcurrentDictionary<string, long>();

    public static T ExecuteWithRetry<T>(this ClientServiceRequest<T> req, Configuration configuration, List<HttpStatusCode> statusCodes = null, ReturnBehaviour behaviour = ReturnBehaviour.Default, string fileId = null, int maxRetry = -1, bool? isExport = null, ScopeMessageType scope = ScopeMessageType.Unknown, List<System.Net.HttpStatusCode> retryableStatusCodes = null, [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = "")
    {
        // -1 means "use the configured count": with no maxRetry argument and GMailRetryCount 5,
        // the executer is built with 5.
        if (maxRetry == -1)
            maxRetry = configuration.GMailRetryCount;
        // Sleep time comes from the manual configuration's defaults, while the third setting is
        // read from GoogleMaxRetryAfterSleepTime.
        var retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(maxRetry, RetryExecuterManualConfiguration.Default().SleepTime, configuration.GoogleMaxRetryAfterSleepTime));
        string RestPath =
            $"API/{(isExport.HasValue && isExport.Value ? "Export" : "Import")}/{req.RestPath}";
        // Label for the retry executer; caller Foo on service drive, method files.get gives "[Foo]
        // -> drive/files.get", and a null Service leaves the part before the slash empty.
        string logName = $"[{callerMemberName}] -> {req.Service?.Name}/{req.MethodName}";

        if (_logger.IsTraceEnabled)
        {
            // The exception handler only logs and returns false, so failures still reach the retry
            // executer unchanged.
            req.AddExceptionHandler(new MelveVia.Migrate.Migration.Google.GoogleHttpExceptionLoggingHandler(_logger));
            req.AddUnsuccessfulResponseHandler(new MelveVia.Migrate.Migration.Google.GoogleUnsuccessfulResponseLoggingHandler(_logger));
        }

        // Each attempt calls Execute again on the same request object, so any state set on req
        // before this call applies to every retry.
        return retryExecuter.Execute(() =>
        {
            return req.Execute();

        }, logName);

    }

    /// <summary>
    /// Runs the generic retrying call repeatedly, moving the request's PageToken forward until no
    /// further page is reported.
    /// </summary>
    public static PermissionList ExecuteWithRetry(this PermissionsResource.ListRequest req, Configuration configuration, List<HttpStatusCode> statusCodes = null, ReturnBehaviour behaviour = ReturnBehaviour.Default, string fileId = null, int maxRetry = -1, bool? isExport = null, ScopeMessageType scope = ScopeMessageType.Unknown, List<System.Net.HttpStatusCode> retryableStatusCodes = null, [System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = "")
    {

        var resultList = new PermissionList() { Items = new List<Permission>() };


        do
        {
            var result = req.ExecuteWithRetry<PermissionList>(configuration, statusCodes, behaviour, fileId, maxRetry, isExport, scope, retryableStatusCodes, callerMemberName);

            if (result != null)
            {

                // Writing the token back onto the same request makes the next iteration fetch the
                // following page; a null or empty token ends the loop.
                req.PageToken = result.NextPageToken;


                // Pages without items add nothing, so ETag, Kind and SelfLink come from the last
                // page that had items; if none had any, those stay unset and Items is empty.
                if (result.Items != null && result.Items.Any())
                {
                    resultList.Items.AddAll(result.Items);
                    resultList.ETag = result.ETag;
                    resultList.Kind = result.Kind;
                    resultList.SelfLink = result.SelfLink;
                }

            }
            else
            {
                // Clearing the token stops the loop instead of reissuing the same page.
                req.PageToken = null;
            }


        } while (!String.IsNullOrEmpty(req.PageToken));

        return resultList;
    }

}
