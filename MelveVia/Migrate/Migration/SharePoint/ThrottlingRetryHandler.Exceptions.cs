using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.ExceptionServices;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Migration.SharePoint.Common;

namespace MelveVia.Migrate.Migration.SharePoint;

/// <summary>
/// The exception half: how a failed call is logged between attempts, and what is thrown once the
/// attempts are used up.
/// </summary>
internal partial class ThrottlingRetryHandler
{
	/// <summary>
	/// Waits as HandleWebException does for the statuses given (403 counting as not found), or
	/// by the status's own handling when none are given.
	/// </summary>
	public void HandleWebException(string url, int retryCount, WebException webException, List<HttpStatusCode> retryStatuses = null)
	{
		if ((webException?.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Forbidden && retryStatuses != null && retryStatuses.Contains(HttpStatusCode.Forbidden))
		{
			ExponentialDelayHelper.ExponentialDelay(retryCount, url, webException);
			return;
		}

		HandleWebException(url, retryCount, webException, retryStatuses, null, null);
	}

	/// <summary>
	/// The exception to throw once the attempts are used up: the migration's own exceptions as
	/// they are, a 404 as an item not found, anything else as a SharePoint migration failure
	/// keeping the original as inner exception.
	/// </summary>
	protected Exception ToFinalException(Exception exception)
	{
		if (exception is SharePointMigrationException or SharePointItemNotFoundException or FailMigrationException or OperationCanceledException)
		{
			return exception;
		}

		if ((exception as WebException)?.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
		{
			return new SharePointItemNotFoundException(exception.Message, exception);
		}

		return new SharePointMigrationException(exception.GetBaseException().Message, exception);
	}

	protected Exception WrapException(Exception exception) => ToFinalException(exception);

	protected Exception GetInnerException(Exception exception) => ToFinalException(exception);

	protected Exception HandleThrownException(Exception exception) => ToFinalException(exception);

	protected Exception Throw(Exception exception) => ToFinalException(exception);

	/// <summary>
	/// A 403 for an item that SharePoint cannot find under its folder is reported as not found.
	/// </summary>
	protected Exception CheckSuccessfulForbiddenException(Exception exception)
	{
		return (exception as WebException)?.Response is HttpWebResponse { StatusCode: HttpStatusCode.Forbidden }
			? new SharePointItemNotFoundException(exception.Message, exception)
			: ToFinalException(exception);
	}

	protected void LogError(Exception exception) => Logger.Warn(exception, exception.Message);

	protected void LogException(Exception exception) => Logger.Warn(exception, exception.Message);

	protected void HandleException(Exception exception) => Logger.Warn(exception, exception.Message);

	protected void HandleInvalidOperationException(Exception exception) => Logger.Warn(exception, exception.Message);

	/// <summary>
	/// A cancelled migration is not retried: its exception is rethrown at once. Anything else is
	/// logged and left to the retry.
	/// </summary>
	protected void CheckForTermination(Exception exception)
	{
		if (exception is OperationCanceledException or FailMigrationException)
		{
			ExceptionDispatchInfo.Capture(exception).Throw();
		}

		Logger.Warn(exception, exception.Message);
	}
}
