using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// One line for an exception and everything inside it: the messages of an aggregate's
    /// exceptions and of each inner exception, each message once.
    /// </summary>
    public static class ExceptionFlattening
    {
        public static string GetFlattenedMessage(this Exception exception)
        {
            var messages = new List<string>();
            Collect(exception, messages);
            return string.Join(" | ", messages);
        }

        private static void Collect(Exception exception, List<string> messages)
        {
            if (exception is AggregateException aggregate)
            {
                foreach (var inner in aggregate.Flatten().InnerExceptions)
                {
                    Collect(inner, messages);
                }

                return;
            }

            for (var current = exception; current != null; current = current.InnerException)
            {
                if (!messages.Contains(current.Message))
                {
                    messages.Add(current.Message);
                }
            }
        }
    }
}
