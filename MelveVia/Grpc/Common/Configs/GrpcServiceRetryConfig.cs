/*
 * Retry settings for gRPC calls with defaults, plus a parser that turns the comma-separated
 * RetryableStatusCodes string into StatusCode values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grpc.Core;
using NLog;

namespace MelveVia.Grpc.Common.Configs
{

    public class GrpcServiceRetryConfig
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(GrpcServiceRetryConfig));

        public GrpcServiceRetryConfig()
        {

        }

        public int Timeout { get; set; } = 30;
        public int MaxAttempts { get; set; } = 5;
        public int InitialBackoff { get; set; } = 2;
        public int MaxBackoff { get; set; } = 30;
        public float BackoffMultiplier { get; set; } = 1.8f;
        public string RetryableStatusCodes { get; set; } = "Unavailable,Internal";

        /// <summary>
        /// Splits on commas and drops empty entries. It keeps names that Enum.TryParse accepts and
        /// logs a warning for the rest, so "Unavailable,Bogus" yields [Unavailable] and one
        /// warning. A null string is treated as an empty list.
        /// </summary>
        public List<StatusCode> GetRetryableStatusCodes()
        {
            var statusCodes = new List<StatusCode>();

            foreach (var statusCodeStr in this.RetryableStatusCodes?.Split(',', StringSplitOptions.RemoveEmptyEntries)
                ?.ToList() ?? new List<string>())
            {
                if (Enum.TryParse(statusCodeStr, out StatusCode statusCode))
                {
                    statusCodes.Add(statusCode);
                }
                else
                {
                    Logger.Warn("Invalid retryable status code: {0}", statusCodeStr);
                }
            }

            // Ensure we have default retryable codes if none are specified
            if (statusCodes.Count == 0)
            {
                // This fallback (Unavailable, DeadlineExceeded) differs from the property default
                // of Unavailable and Internal. It applies whenever the string is null, empty or
                // contains no valid name.
                statusCodes.Add(StatusCode.Unavailable);
                statusCodes.Add(StatusCode.DeadlineExceeded);
            }

            return statusCodes;
        }
    }
}
