/*
 * Models a mailbox rule with its conditions, exceptions and actions, and keeps an MD5 fingerprint
 * of its content. Save first recomputes MD5Hash through GenerateHash. It then logs the rule as
 * JSON when trace output is on, and hands the rule to _dbAccess with the caller's allowUpdate
 * flag. MailRuleActions.ToString sorts its lists, so their order does not change the fingerprint.
 */
using MelveVia.Migrate.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using NLog;

namespace MelveVia.Migrate.Migration.Core.InternalObjects.MailboxRules
{
    public class InternalMailRule : InternalValueBase, IBasicInternalItem
    {
        /// <summary>
        /// Only Save uses it, for trace output.
        /// </summary>
        private static readonly NLog.Logger logger = LogManager.GetLogger("CloudMigrate.Migration.Core.InternalObjects.MailboxRules.InternalMailRule");

        public string DisplayName { get; set; }
        public int Priority { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsNotSupported { get; set; }
        public bool IsInError { get; set; }
        public MailRuleConditions Conditions { get; set; }
        public MailRuleExceptions Exceptions { get; set; }
        public MailRuleActions Actions { get; set; }

        /// <summary>
        /// Empty until Save or a caller runs GenerateHash. Priority and ExtraInfo do not feed it,
        /// so changing only those leaves the hash unchanged.
        /// </summary>
        public string MD5Hash { get; set; } = string.Empty;

        public string ExtraInfo { get; set; }

        public InternalMailRule() : base(null, null)
        {
        }

        public InternalMailRule(Configuration configuration, string userId) : base(configuration, userId)
        {
        }

        /// <summary>
        /// Refreshing the hash before the write keeps the saved MD5Hash in step with the saved
        /// fields. The result of _dbAccess.Save is returned as is.
        /// </summary>
        public override bool Save(bool allowUpdate)
        {
            this.MD5Hash = this.GenerateHash();

            // The check skips serializing the whole rule when trace output is off.
            if (logger.IsTraceEnabled)
            {
                logger.Trace("InternalRuleRecord:Save", JsonConvert.SerializeObject(this));
            }

            // Save record to database
            return _dbAccess.Save(this, allowUpdate);
        }

        /// <summary>
        /// Parts are appended with no separator. For example, DisplayName "A" with IsEnabled true,
        /// the other flags false and no sections gives "ATrueFalseFalse", which is then hashed. A
        /// null DisplayName adds nothing.
        /// </summary>
        public string GenerateHash()
        {
            var source = new StringBuilder();

            source.Append(this.DisplayName);
            source.Append(this.IsEnabled);
            source.Append(this.IsNotSupported);
            source.Append(this.IsInError);

            // A null section adds nothing, so it hashes the same as a section whose text is empty.
            if (this.Conditions != null)
            {
                source.Append(this.Conditions.ToString());
            }

            if (this.Exceptions != null)
            {
                source.Append(this.Exceptions.ToString());
            }

            if (this.Actions != null)
            {
                source.Append(this.Actions.ToString());
            }

            return StringUtil.MD5(source.ToString(), true);
        }
    }

    /// <summary>
    /// The lists start empty and must stay non-null, since ToString sorts each of them.
    /// </summary>
    public class MailRuleActions
    {
        public IList<string> AssignCategories { get; set; } = new List<string>();
        public string CopyToFolder { get; set; }
        public bool Delete { get; set; }
        public IList<string> ForwardAsAttachmentToRecipients { get; set; } = new List<string>();
        public IList<string> ForwardToRecipients { get; set; } = new List<string>();
        public Importance MarkImportance { get; set; } = Importance.None;
        public bool MarkAsRead { get; set; }
        public string MoveToFolder { get; set; }
        public bool PermanentDelete { get; set; }
        public IList<string> RedirectToRecipients { get; set; } = new List<string>();
        public IList<string> SendSMSAlertToRecipients { get; set; } = new List<string>();
        public string ServerReplyWithMessage { get; set; }
        public bool StopProcessingRules { get; set; }


        /// <summary>
        /// Feeds GenerateHash. The categories, Delete, MarkImportance, PermanentDelete,
        /// ServerReplyWithMessage, StopProcessingRules, the copy and move folders and the forward
        /// and redirect recipient lists affect it.
        /// </summary>
        public override string ToString()
        {
            var source = new StringBuilder();
            // Categories are sorted case-insensitively so that their order does not change the
            // hash. For example, ["b","A"] with the defaults gives "A;b;False;None;False;;False;;;;;".
            // AssignCategories must not be null, or this line throws.
            source.Append(string.Join(";", this.AssignCategories.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            // Booleans print as True or False and MarkImportance prints as its enum name. A null
            // string prints as empty, the same as an empty string.
            source.Append($";{this.Delete};{this.MarkImportance};{this.PermanentDelete};{this.ServerReplyWithMessage};{this.StopProcessingRules}");
            source.Append($";{this.CopyToFolder};{this.MoveToFolder}");
            // Recipients are joined by commas within a list, and the lists are set apart by
            // semicolons. Sorting makes [b, A] and [A, b] give the same text.
            source.Append(";" + string.Join(",", this.ForwardToRecipients.OrderBy(r => r, StringComparer.OrdinalIgnoreCase)));
            source.Append(";" + string.Join(",", this.ForwardAsAttachmentToRecipients.OrderBy(r => r, StringComparer.OrdinalIgnoreCase)));
            source.Append(";" + string.Join(",", this.RedirectToRecipients.OrderBy(r => r, StringComparer.OrdinalIgnoreCase)));
            return source.ToString();
        }
    }
}
