using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using NLog;

namespace MelveVia.Migrate.Migration.Imap
{
    /// <summary>
    /// Sign-in and message listing on a plain IMAP client, for the mail scan: the same connection
    /// settings and sign-in modes as the exporter, without its retries.
    /// </summary>
    public static class ImapExtensions
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(ImapExtensions));

        /// <summary>
        /// Connects to the host and signs in as the user in the configured mode; false when either
        /// fails. Without useConfig, implicit TLS on port 993 is used, as in the exporter.
        /// </summary>
        public static bool TryLogin(this Chilkat.Imap imap, Configuration configuration, string hostname, string userName, string password, bool useConfig)
        {
            imap.PeekMode = true;
            if (useConfig)
            {
                imap.Ssl = configuration.ImapSSL;
                imap.Port = configuration.ImapServerPort;
                imap.ConnectTimeout = configuration.ImapServerConnectTimeout;
                imap.ReadTimeout = configuration.ImapServerReadTimeout;
            }
            else
            {
                imap.Ssl = true;
                imap.Port = 993;
            }

            if (!imap.Connect(hostname))
            {
                _logger.Warn("Could not connect to {0}: {1}", hostname, imap.LastErrorText);
                return false;
            }

            bool success;
            switch (configuration.ImapAuthentication)
            {
                case ImapAuthentication.LoginImpersonate:
                    imap.AuthMethod = "PLAIN";
                    imap.AuthzId = userName;
                    success = imap.Login(configuration.ImapAdminName, configuration.ImapAdminPassword);
                    break;
                case ImapAuthentication.LoginUser:
                    success = imap.Login(userName, password);
                    break;
                case ImapAuthentication.LoginMaster:
                    success = imap.Login(configuration.ImapAdminName, configuration.ImapAdminPassword);
                    if (success)
                    {
                        var proxyResponse = imap.SendRawCommand("PROXYAUTH \"" + (userName ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
                        _logger.Debug(@"PROXYAUTH response {result}", imap.LastResponse);
                        success = GenericImapExporter.IsTaggedOk(proxyResponse);
                    }
                    break;
                default:
                    throw new ImapExporterException("Unknown authentication method");
            }

            if (!success)
            {
                _logger.Warn("Could not sign in as {0}: {1}", userName, imap.LastErrorText);
            }

            return success && imap.IsLoggedIn();
        }

        /// <summary>
        /// The headers of the folder's messages that match the configured date range. A message
        /// whose Message-Id is already in processedMessageIds (seen in an earlier folder) is left
        /// out, and each new id is added to it. Null when the folder can't be selected or searched.
        /// </summary>
        public static IEnumerable<EmailWrapper> EnumerateEmails(this Chilkat.Imap imap, string userName, string folderName, Configuration configuration, HashSet<string> processedMessageIds)
        {
            if (!imap.SelectMailbox(folderName))
            {
                _logger.Warn("Could not select mailbox {0} of {1}: {2}", folderName, userName, imap.LastErrorText);
                return null;
            }

            using (var set = imap.Search(configuration.ToImapFilterString(), true))
            {
                if (set == null)
                {
                    _logger.Warn("Could not search mailbox {0} of {1}: {2}", folderName, userName, imap.LastErrorText);
                    return null;
                }

                var emails = new List<EmailWrapper>();
                for (int i = 0; i < set.Count; i++)
                {
                    var email = imap.FetchSingleHeader(set.GetId(i), true);
                    if (email == null)
                    {
                        _logger.Warn("Could not fetch the header of message {0} in {1}: {2}", set.GetId(i), folderName, imap.LastErrorText);
                        continue;
                    }

                    var messageId = email.GetHeaderField("Message-Id");
                    if (messageId == null && configuration.ImapAutoMessageIds)
                    {
                        messageId = MessageIdHelper.AutoGenerateId(email);
                    }

                    if (messageId != null && !processedMessageIds.Add(messageId))
                    {
                        continue;
                    }

                    emails.Add(new EmailWrapper(email));
                }

                return emails;
            }
        }
    }
}
