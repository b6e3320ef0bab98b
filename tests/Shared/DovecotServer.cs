/*
 * Starts a private Dovecot IMAP server for a test and stops it on dispose. The constructor writes
 * a passwd file and a configuration into a temporary folder, then starts the server on a port
 * picked beforehand. It returns only once a TCP connection to that port succeeds. Append then logs
 * in as a user to store messages built with Message, and Dispose stops the server and removes the
 * folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;

namespace MelveVia.Tests.Shared
{
    // A Dovecot IMAP server (Debian's dovecot-imapd, which .ci/run installs) of the test's own: its
    // configuration, users (plain passwords) and maildirs in a temporary folder, on a free port of
    // 127.0.0.1 without TLS. Linked into each test project that needs one.
    public sealed class DovecotServer : IDisposable
    {
        /// <summary>
        /// Twelve hex digits of a new GUID give each instance its own folder, so parallel servers
        /// don't share files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dovecot-" + Guid.NewGuid().ToString("N")[..12]);

        public DovecotServer(params (string User, string Password)[] users)
        {
            Port = FreePort();
            Directory.CreateDirectory(Path.Combine(_folder, "run"));
            Directory.CreateDirectory(Path.Combine(_folder, "state"));
            Directory.CreateDirectory(Path.Combine(_folder, "home"));
            // Each user becomes a line "user:{PLAIN}password::::::", for example ("ann", "pw")
            // gives "ann:{PLAIN}pw::::::", read by the passwd-file driver with scheme PLAIN.
            File.WriteAllLines(Path.Combine(_folder, "passwd"), users.Select(u => $"{u.User}:{{PLAIN}}{u.Password}::::::"));

            // As root the mail processes run as the system's "mail" account; otherwise as the caller.
            bool root = Environment.UserName == "root";
            string account = root ? "mail" : Environment.UserName;
            if (root)
            {
                // Mail processes run as "mail" under root, so that account must own the home tree
                // to create maildirs in it.
                Run("chown", "-R", "mail:mail", Path.Combine(_folder, "home"));
            }

            // Without root, internal and login processes run as the caller, and empty chroot
            // settings keep them out of chroot. The imaps listener is disabled with port 0. The
            // static userdb points each user's home at home/<user>, and the maildir lives under
            // it.
            File.WriteAllText(ConfigurationFile, $$"""
                protocols = imap
                listen = 127.0.0.1
                base_dir = {{_folder}}/run
                state_dir = {{_folder}}/state
                log_path = {{_folder}}/dovecot.log
                ssl = no
                disable_plaintext_auth = no
                auth_mechanisms = plain login
                first_valid_uid = 1
                {{(root ? string.Empty : $"default_internal_user = {account}\ndefault_login_user = {account}")}}
                passdb {
                  driver = passwd-file
                  args = scheme=PLAIN username_format=%u {{_folder}}/passwd
                }
                userdb {
                  driver = static
                  args = uid={{account}} gid={{(root ? "mail" : account)}} home={{_folder}}/home/%u
                }
                mail_location = maildir:~/Maildir
                service anvil {
                  chroot =
                }
                service imap-login {
                  chroot =
                  inet_listener imap {
                    address = 127.0.0.1
                    port = {{Port}}
                  }
                  inet_listener imaps {
                    port = 0
                  }
                }
                """);
            // The command returns once the server is launched, so the loop below waits for the
            // listener.
            Run("/usr/sbin/dovecot", "-c", ConfigurationFile);
            // It tries up to 100 times with 100 ms between tries, about ten seconds, before giving
            // up.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using var client = new TcpClient("127.0.0.1", Port);
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }

            // The server's log is put into the exception so a failed start shows Dovecot's own
            // reason.
            throw new InvalidOperationException("Dovecot did not start: " + File.ReadAllText(Path.Combine(_folder, "dovecot.log")));
        }

        public int Port { get; }

        private string ConfigurationFile => Path.Combine(_folder, "dovecot.conf");

        // Puts messages into a user's folder (created when missing), as a mail client would.
        public void Append(string user, string password, string folder, params MimeMessage[] messages)
        {
            using var client = new ImapClient();
            client.Connect("127.0.0.1", Port, SecureSocketOptions.None);
            client.Authenticate(user, password);
            var target = client.Inbox;
            // INBOX is matched without regard to case. Any other name is looked up, or created,
            // directly under the first personal namespace.
            if (!string.Equals(folder, "INBOX", StringComparison.OrdinalIgnoreCase))
            {
                var personal = client.GetFolder(client.PersonalNamespaces[0]);
                target = personal.GetSubfolders().FirstOrDefault(f => f.Name == folder) ?? personal.Create(folder, true);
            }

            foreach (var message in messages)
            {
                target.Append(new AppendRequest(message));
            }

            // Passing true sends LOGOUT before closing the connection.
            client.Disconnect(true);
        }

        public static MimeMessage Message(string from, string to, string subject, string body)
        {
            var message = new MimeMessage();
            message.From.Add(MailboxAddress.Parse(from));
            message.To.Add(MailboxAddress.Parse(to));
            message.Subject = subject;
            message.Date = DateTimeOffset.Now;
            message.Body = new TextPart("plain") { Text = body };
            return message;
        }

        /// <summary>
        /// Stopping comes first. The folder is deleted even if the stop command fails, and a failed
        /// delete is ignored so cleanup can't fail a test.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Run("/usr/sbin/dovecot", "-c", ConfigurationFile, "stop");
            }
            finally
            {
                try
                {
                    Directory.Delete(_folder, true);
                }
                catch (IOException)
                {
                }
            }
        }

        private static int FreePort()
        {
            // Port 0 makes the OS pick a free port. The listener is stopped at once so the server
            // can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void Run(string program, params string[] arguments)
        {
            // No output is redirected: the server's master process keeps its parent's handles.
            using var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false })!;
            process.WaitForExit();
            // A nonzero exit throws, with the command line in the message.
            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException($"{program} {string.Join(' ', arguments)} failed with {process.ExitCode}.");
            }
        }
    }
}
