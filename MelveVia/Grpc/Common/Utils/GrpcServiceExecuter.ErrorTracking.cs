using System;
using Grpc.Core;

namespace MelveVia.Grpc.Common.Utils
{
    public partial class GrpcServiceExecuter
    {
        /// <summary>
        /// Logs a failed call with its elapsed time. When deadline tracking is on, a deadline
        /// failure is remembered; once maxDeadlineExceptions of them fall within the keep window,
        /// OnDeadlineErrorOverEvent is raised and the count starts again.
        /// </summary>
        private void LogErrorAndNotifyIsKeepTrackErrorsSet(Exception exception, string actionInfo, DateTime actionTimer)
        {
            logger.Error(exception, "{0} {1}", actionInfo, (DateTime.UtcNow - actionTimer).TotalMilliseconds);

            if (!hasKeepTrackDeadlineTimeoutErrors
                || exception is not RpcException { StatusCode: StatusCode.DeadlineExceeded })
            {
                return;
            }

            bool limitReached;
            lock (locker)
            {
                deadlineExceptionDates.Add(DateTime.UtcNow);
                deadlineExceptionDates.RemoveAll(IsDeadlineException);
                limitReached = deadlineExceptionDates.Count >= maxDeadlineExceptions;
                if (limitReached)
                {
                    deadlineExceptionDates.Clear();
                }
            }

            if (limitReached)
            {
                OnDeadlineErrorOverEvent?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
