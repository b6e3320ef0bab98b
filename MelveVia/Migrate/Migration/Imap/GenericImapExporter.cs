/*
 * IMAP exporter for a generic server: it supplies ImapBaseExporter with the configured host, a
 * retry limit, its own exception type and item exporter, and logs in by one of three methods
 * picked from the configuration. The master method signs in as the admin and then sends a raw
 * PROXYAUTH command, whose user argument is built by QuoteImapString and whose tagged reply is
 * judged by IsTaggedOk.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using NLog;

namespace MelveVia.Migrate.Migration.Imap
{
    public class GenericImapExporter : ImapBaseExporter
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(GenericImapExporter));

        public GenericImapExporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics statistics, IImportMonitor monitor)
            : base(configuration, userConfiguration, statistics, monitor, new ImapSpecialFolderService(configuration), true, true)
        {
        }

        public Dictionary<ImapSpecialFolderType, string> GetSpecialFolders()
        {
            // TestConnection runs first, and the base field _specialFolders is returned as it
            // stands afterwards.
            TestConnection();
            return _specialFolders;
        }

        protected override string ImapHostName => _configuration.ImapServerAddress;
        protected override int MaxRetryCount => 10;

        protected override Exception GetExporterException(string errorMessage)
        {
            return new ImapExporterException(errorMessage);
        }

        protected override void ConnectImap()
        {
            ConnectImap(ImapHostName);
        }

        /// <summary>
        /// Returns the login result; an authentication value outside the three handled cases throws
        /// ImapExporterException rather than returning false.
        /// </summary>
        protected override bool AuthenticateImap(string user)
        {
            bool success = false;

            switch (_configuration.ImapAuthentication)
            {
                case ImapAuthentication.LoginImpersonate:
                    // Login using admin account
                    _imap.AuthMethod = "PLAIN";
                    // With SASL PLAIN the admin credentials authenticate while AuthzId names the
                    // user the session acts as.
                    _imap.AuthzId = user;
                    success = _imap.Login(_configuration.ImapAdminName, _configuration.ImapAdminPassword);
                    break;
                case ImapAuthentication.LoginUser:
                    // Login using user account
                    success = _imap.Login(user, _userConfiguration.Password);
                    break;
                case ImapAuthentication.LoginMaster:
                    // Login using admin account, then PROXYAUTH to impersonate the user
                    success = _imap.Login(_configuration.ImapAdminName, _configuration.ImapAdminPassword);
                    // The PROXYAUTH reply is logged; success is true only if the server accepts
                    // PROXYAUTH after the admin login.
                    if (success)
                    {
                        // PROXYAUTH <user>
                        var proxyResponse = _imap.SendRawCommand("PROXYAUTH " + QuoteImapString(user));
                        _logger.Debug(@"PROXYAUTH response {result}", _imap.LastResponse);
                        success = IsTaggedOk(proxyResponse);
                        if (!success)
                        {
                            // Callers check the logged-in state, so a refused PROXYAUTH must not
                            // leave the session signed in as the admin.
                            _imap.Logout();
                        }
                    }
                    break;
                default:
                    throw new ImapExporterException("Unknown authentication method");
            }

            return success;

        }

        /// <summary>
        /// Checks that the second space-separated word of the last line of a raw reply is OK,
        /// ignoring case; "* OK ready\r\nA5 OK done" gives true from "A5 OK done", while "A5 NO
        /// denied", a one-word line, or a null or empty reply gives false.
        /// </summary>
        internal static bool IsTaggedOk(string response)
        {
            if (string.IsNullOrEmpty(response)) return false;
            var lines = response.Trim().Split('\n');
            var parts = lines[lines.Length - 1].Trim().Split(' ');
            return parts.Length > 1 && string.Equals(parts[1], "OK", StringComparison.OrdinalIgnoreCase);
        }

        private static string QuoteImapString(string value)
        {
            // Line breaks are dropped so the value cannot end the command line early, and
            // backslashes are doubled before quotes are escaped so the added backslashes are not
            // doubled again; a"b\c becomes "a\"b\\c".
            var escaped = (value ?? string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
            return "\"" + escaped + "\"";
        }

        protected override IImapItemExporter GetItemExporter(Configuration configuration, UserConfiguration userConfiguration, string itemId, MessageType messageType)
        {
            return new ImapItemExporter(configuration, userConfiguration, itemId, messageType);
        }
    }
}
