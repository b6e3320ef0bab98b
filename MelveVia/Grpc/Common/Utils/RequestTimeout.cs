/*
 * Computes UTC call deadlines. A zero or negative value falls back to 60 seconds.
 */
using System;

namespace MelveVia.Grpc.Common.Utils
{
    public static class RequestTimeout
    {
        public static DateTime GetDeadline(int seconds = 0)
        {
            DateTime now = DateTime.UtcNow;
            return now.AddSeconds(seconds > 0 ? seconds : Constants.CLIENT_CALL_TIMEOUT_SECONDS);
        }
    }
}
