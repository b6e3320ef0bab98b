using System;
using MelveVia.Migrate.Migration.Core.Enums;

namespace MelveVia.Migrate.Migration.Core
{
    // The half of ItemExporterBase that holds the item error writer that the
    // shorter SaveItemError overload forwards to, and the header filter that SaveEmailMessage asks.
    public abstract partial class ItemExporterBase
    {
        /// <summary>
        /// Stores a failed export result for one item. The id, type, code and reason go on the
        /// result, which is saved; the error is logged with the exception. Statistics, when given,
        /// are not counted here: the callers count their own item kinds.
        /// </summary>
        public static void SaveItemError(ItemResultExport itemResult, string messageId, MessageType type, int code, string reason, Exception ex, IUserStatistics statistics = null)
        {
            if (itemResult == null)
            {
                throw new ArgumentNullException(nameof(itemResult));
            }

            itemResult.Id = messageId ?? Guid.NewGuid().ToString();
            itemResult.DetailedType = type.ToString();
            itemResult.Code = code;
            itemResult.Reason = reason ?? ex?.Message;
            itemResult.Save(true);

            _log.Error(ex, "Item {0} ({1}) failed with {2}: {3}", messageId, type, code, itemResult.Reason);
        }

        /// <summary>
        /// True when the message carries a header named in ExcludeEmailHeaderRegex whose value
        /// matches that entry's pattern (Name is the header, Value the pattern, case-insensitive).
        /// Empty names or patterns are ignored; a pattern that is not a valid regex matches nothing.
        /// </summary>
        protected bool ShouldSkipRegexMatchedMessage(IInternalMailMessage message)
        {
            var rules = _configuration?.ExcludeEmailHeaderRegex;
            if (message == null || rules == null || rules.Count == 0)
            {
                return false;
            }

            foreach (var rule in rules)
            {
                if (rule == null || string.IsNullOrEmpty(rule.Name) || string.IsNullOrEmpty(rule.Value))
                {
                    continue;
                }

                try
                {
                    if (message.HasHeaderMatching(rule.Name, rule.Value, false))
                    {
                        _log.Debug("Message {0} skipped: header {1} matches {2}", _messageId, rule.Name, rule.Value);
                        return true;
                    }
                }
                catch (ArgumentException ex)
                {
                    _log.Warn(ex, "Header rule {0} has an invalid pattern {1}", rule.Name, rule.Value);
                }
            }

            return false;
        }
    }
}
