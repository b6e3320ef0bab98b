using System;

namespace MelveVia.Migrate.Migration.Core
{
    public static partial class MailFilter
    {
        /// <summary>
        /// True when the mail's date lies within the configured email date range. A bound left
        /// unset (DateTime.MinValue) does not limit; both bounds are inclusive.
        /// </summary>
        public static bool CheckMailDateIsInRange(Configuration configuration, string id, string subject, DateTime date)
        {
            return CheckDateIsInRange(configuration.EmailFromDate, configuration.EmailToDate, id, subject, date);
        }

        /// <summary>
        /// True when the chat message's date lies within the configured chat date range, with the
        /// same rules as CheckMailDateIsInRange.
        /// </summary>
        public static bool CheckChatDateIsInRange(Configuration configuration, string id, string subject, DateTime date)
        {
            return CheckDateIsInRange(configuration.ChatMessagesFromDate, configuration.ChatMessagesToDate, id, subject, date);
        }

        /// <summary>
        /// The date range rule shared by mail, chat, appointment and task filters.
        /// </summary>
        internal static bool IsInRange(DateTime from, DateTime to, DateTime date)
        {
            return (from == DateTime.MinValue || date >= from) && (to == DateTime.MinValue || date <= to);
        }

        private static bool CheckDateIsInRange(DateTime from, DateTime to, string id, string subject, DateTime date)
        {
            if (IsInRange(from, to, date))
            {
                return true;
            }

            logger.Debug("Skipping item outside the date range => id: {0} subj: {1} date: {2}", id, subject, date);
            return false;
        }
    }
}
