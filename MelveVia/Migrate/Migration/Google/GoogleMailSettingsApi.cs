/*
 * Wraps Gmail API settings calls for one migration direction: labels, filters, forwarding, POP,
 * IMAP, vacation auto-reply, signature and delegates. Each public method first maps the user name
 * to an email address through GoogleAddressUtil. It then asks GoogleServiceFactory for a Gmail
 * service bound to that address, builds the request body from its arguments, and runs the request
 * through ExecuteWithRetry with the shared Configuration. The export flag fixed in the constructor
 * chooses both the address-mapping direction and what the factory is asked for. All fields are
 * readonly and set only in the constructor, so the methods share no changing state and may be
 * called in any order.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Delegate = Google.Apis.Gmail.v1.Data.Delegate;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Google
{
    using Label = global::Google.Apis.Gmail.v1.Data.Label;
    public class GoogleMailSettingsApi
    {
        /// <summary>
        /// Passed to every GmailSettings call, and straight to GetEmail in the two delegate
        /// methods.
        /// </summary>
        private readonly bool _export;
        private readonly GoogleServiceFactory _googleServiceFactory;
        private readonly Configuration _configuration;
        private readonly Direction _direction;

        /// <summary>
        /// export true gives Direction.Export and false gives Direction.Import; the factory is
        /// built once from the same configuration and reused by every call.
        /// </summary>
        public GoogleMailSettingsApi(bool export, Configuration configuration)
        {
            _export = export;
            _direction = export ? Direction.Export : Direction.Import;
            _configuration = configuration;
            _googleServiceFactory = new GoogleServiceFactory(configuration);
        }

        public void CreateLabel(string userName, string label)
        {
            var email = GoogleAddressUtil.GetEmail(userName, _configuration, _direction);            
            var service = _googleServiceFactory.GmailSettings(email, _export, false);            
            var gmailLabel = new Label()
            {
                Name = label
            };
            var request = service.Users.Labels.Create(gmailLabel, email);
            // The label and filter requests pass ScopeMessageType.Mail and extra arguments to
            // ExecuteWithRetry, while the other settings calls pass only the configuration. The
            // created label is not returned to the caller.
            request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1, false, ScopeMessageType.Mail);
        }

        public IList<Label> RetrieveLabels(string userName)
        {
            var email = GoogleAddressUtil.GetEmail(userName, _configuration, _direction);            
            var service = _googleServiceFactory.GmailSettings(email, _export, false);
            var labels = service.Users.Labels.List(email);
            var result = labels.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1, false, ScopeMessageType.Mail); 
            // A null response yields null instead of throwing, so callers must handle a null list.
            return result?.Labels;
        }

        /// <summary>
        /// The public entry supports only a target label, mark-as-read and archive; star, spam and
        /// trash are always passed as false.
        /// </summary>
        public Filter CreateFilter(string userName, string from, string to, string subject, string hasTheWords, string doesNotHaveTheWords,
            bool? hasAttachment, string labelId, bool shouldMarkAsRead, bool shouldArchive)
        {
            return CreateFilter(userName, from, to, subject, hasTheWords, doesNotHaveTheWords,
                hasAttachment, labelId, shouldMarkAsRead, shouldArchive, false, false, false);
        }

        /// <summary>
        /// Null criterion arguments leave that criterion unset. hasTheWords maps to the Gmail Query
        /// field and doesNotHaveTheWords to NegatedQuery.
        /// </summary>
        private Filter CreateFilter(string userName, string from, string to, string subject, string hasTheWords, string doesNotHaveTheWords,
           bool? hasAttachment, string labelId, bool shouldMarkAsRead, bool shouldArchive,
           bool shouldStar, bool shouldMarkSpam, bool shouldTrash)
        {
            var email = GoogleAddressUtil.GetEmail(userName, _configuration, _direction);          
            var service = _googleServiceFactory.GmailSettings(email, _export, false);
            var filter = new Filter()
            {
                Criteria = new FilterCriteria
                {
                    From = from,
                    To = to,
                    Subject = subject,
                    Query = hasTheWords,
                    NegatedQuery = doesNotHaveTheWords,
                    HasAttachment = hasAttachment
                },
                Action = new FilterAction()
            };
            // Filter actions are expressed as Gmail label IDs to add and to remove: removing
            // UNREAD marks mail read and removing INBOX archives it. Example: labelId "Label_7"
            // with shouldMarkAsRead and shouldArchive true gives AddLabelIds ["Label_7"] and
            // RemoveLabelIds ["UNREAD", "INBOX"].
            List<string> labelIds = new List<string>();
            List<string> labelIdsToRemove = new List<string>();
            // A null or empty labelId adds no user label, so a filter can still just mark read or
            // archive.
            if (!string.IsNullOrEmpty(labelId))
            {
                labelIds.Add(labelId);
            }

            if (shouldStar)
            {
                labelIds.Add("STARRED");
            }

            if (shouldTrash)
            {
                labelIds.Add("TRASH");
            }

            if (shouldMarkAsRead)
            {
                labelIdsToRemove.Add("UNREAD");
            }
            if (shouldArchive)
            {
                labelIdsToRemove.Add("INBOX");
            }
            if (shouldMarkSpam)
            {
                labelIdsToRemove.Add("SPAM");
            }

            // Both lists are always assigned, even when empty, so neither action field is ever
            // null.
            filter.Action.AddLabelIds = labelIds;
            filter.Action.RemoveLabelIds = labelIdsToRemove;

            var request = service.Users.Settings.Filters.Create(filter, email);
            // Returns the filter object from the create response.
            return request.ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1, false, ScopeMessageType.Mail);
        }

        public AutoForwarding UpdateForwarding(string userName, bool? enable, string forwardTo, string action)
        {
            var email = GoogleAddressUtil.GetEmail(userName, _configuration, _direction);            
            // The third argument is true here and in AddDelegate, and false in every other method
            // of this class.
            var service = _googleServiceFactory?.GmailSettings(email, _export, true);
            var forwarding = new AutoForwarding()
            {
                Enabled = enable
            };

            // Only an explicit true sets the target address and disposition and registers the
            // address. A null or false value sends just the Enabled value.
            if (enable.HasValue && enable.Value)
            {
                forwarding.EmailAddress = forwardTo;
                forwarding.Disposition = action;

                var forwardingAddress = new ForwardingAddress()
                {
                    ForwardingEmail = forwardTo
                };
                // The forwarding address is created before auto-forwarding is updated, because
                // Gmail accepts only an address already listed as a forwarding address for the
                // account. This call uses plain Execute, not ExecuteWithRetry, so a failure here
                // throws before the update runs.
                var create = service.Users.Settings.ForwardingAddresses.Create(forwardingAddress, email);
                create?.Execute();
            }

            var request = service.Users.Settings.UpdateAutoForwarding(forwarding, email);
            return request.ExecuteWithRetry(_configuration);
        }

        public AutoForwarding RetrieveForwarding(string userName)
        {
            var email = GoogleAddressUtil.GetEmail(userName, _configuration, _direction);            
            var service = _googleServiceFactory.GmailSettings(email, _export, false);
            var request = service.Users.Settings.GetAutoForwarding(email);
            return request.ExecuteWithRetry(_configuration);
        }

        public PopSettings UpdatePop(string userName, string disposition, string accessWindow)
        {
            var email = GoogleAddressUtil.GetEmail(userName, _configuration, _direction);            
            var service = _googleServiceFactory.GmailSettings(email, _export, false);
            var popSettings = new PopSettings()
            {
                Disposition = disposition,
                AccessWindow = accessWindow
            };
            // Disposition and accessWindow are sent exactly as given, with no checking here.
            var request = service.Users.Settings.UpdatePop(popSettings, email);
            return request.ExecuteWithRetry(_configuration);
        }

        public PopSettings RetrievePop(string userName)
        {
            var email = GoogleAddressUtil.GetEmail(userName, _configuration, _direction);            
            var service = _googleServiceFactory.GmailSettings(email, _export, false);
            var request = service.Users.Settings.GetPop(email);
            return request.ExecuteWithRetry(_configuration);
        }

        public ImapSettings UpdateImap(string userName, bool? enable, bool? autoExpunge, string expungeBehaviour, int? maxFolderSize)
        {
            var email = GoogleAddressUtil.GetEmail(userName, _configuration, _direction);            
            var service = _googleServiceFactory.GmailSettings(email, _export, false);
            var imapSettings = new ImapSettings()
            {
                Enabled = enable,
                AutoExpunge = autoExpunge,
                ExpungeBehavior = expungeBehaviour,
                MaxFolderSize = maxFolderSize
            };
            // Null arguments leave the matching IMAP setting unset in the request body.
            var request = service.Users.Settings.UpdateImap(imapSettings, email);
            return request.ExecuteWithRetry(_configuration);
        }

        public ImapSettings RetrieveImap(string userName)
        {
            var email = GoogleAddressUtil.GetEmail(userName, _configuration, _direction);            
            var service = _googleServiceFactory.GmailSettings(email, _export, false);
            var request = service.Users.Settings.GetImap(email);
            return request.ExecuteWithRetry(_configuration);
        }

        public void UpdateVacation(string userName, bool? enable, string subject, string message, string messageHtml,
            bool? contactsOnly, bool? domainOnly, long? startDate, long? endDate)
        {
            // A user name that is already a valid email address is used as given; only other names
            // go through GoogleAddressUtil.
            var email = StringUtil.IsValidEmail(userName)
                ? userName
                : GoogleAddressUtil.GetEmail(userName, _configuration, _direction);            
            var service = _googleServiceFactory.GmailSettings(email, _export, false);
            // Empty message bodies become null, so no empty plain-text or HTML body is sent; null
            // stays null. The start and end times are passed through unchanged.
            var vacationSettings = new VacationSettings
            {
                ResponseSubject = subject,
                EnableAutoReply = enable,
                RestrictToContacts = contactsOnly,
                RestrictToDomain = domainOnly,
                ResponseBodyHtml = messageHtml != string.Empty ? messageHtml : null,
                ResponseBodyPlainText = message != string.Empty ? message : null,
                StartTime = startDate,
                EndTime = endDate
            };
            var request = service.Users.Settings.UpdateVacation(vacationSettings, email);
            // The updated settings are discarded, so the method returns nothing.
            request.ExecuteWithRetry(_configuration);
        }

        public VacationSettings RetrieveVacation(string userName)
        {
            var email = GoogleAddressUtil.GetEmail(userName, _configuration, _direction);            
            var service = _googleServiceFactory.GmailSettings(email, _export, false);
            var request = service.Users.Settings.GetVacation(email);
            return request.ExecuteWithRetry(_configuration);
        }

        public SendAs UpdateSignature(string userName, string signature)
        {
            var email = GoogleAddressUtil.GetEmail(userName, _configuration, _direction);            
            var service = _googleServiceFactory.GmailSettings(email, _export, false);
            var sendAs = new SendAs()
            {
                Signature = signature
            };
            // The user's own address serves as both user ID and send-as alias, so this updates the
            // signature of the primary address.
            var request = service.Users.Settings.SendAs.Update(sendAs, email, email);
            return request.ExecuteWithRetry(_configuration);
        }

        public SendAs RetrieveSignature(string userName)
        {
            var email = GoogleAddressUtil.GetEmail(userName, _configuration, _direction);           
            var service = _googleServiceFactory.GmailSettings(email, _export, false);
            var request = service.Users.Settings.SendAs.Get(email, email);
            return request.ExecuteWithRetry(_configuration);
        }

        public IList<Delegate> GetDelegates(string userName)
        {
            // The delegate methods pass the export flag itself to GetEmail, where the other
            // methods pass the Direction value.
            var email = GoogleAddressUtil.GetEmail(userName, _configuration, _export);          
            var service = _googleServiceFactory.GmailSettings(email, _export, false);
            var request = service.Users.Settings.Delegates.List(email);
            var result = request.ExecuteWithRetry(_configuration);
            // A null response gives null, not an empty list.
            return result?.Delegates;
        }

        public void AddDelegate(string userName, string delegateEmail)
        {
            var email = GoogleAddressUtil.GetEmail(userName, _configuration, _export);
            var service = _googleServiceFactory.GmailSettings(email, _export, true);
            var delegateObj = new Delegate()
            {
                DelegateEmail = delegateEmail
            };
            var request = service.Users.Settings.Delegates.Create(delegateObj, email);
            // The created delegate is not returned to the caller.
            request.ExecuteWithRetry(_configuration);
        }
    }
}
