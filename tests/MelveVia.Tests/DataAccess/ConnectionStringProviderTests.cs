/*
 * Round-trips a connection string through ConnectionStringProvider: the encrypted form must not
 * contain the password, and a provider configured with that form must return the original string.
 */
using Microsoft.Extensions.Configuration;
using ObbeNo.DataAccess;
using Xunit;

namespace MelveVia.Tests.DataAccess
{
    // The installer utilities write the connection string encrypted (ConfigService); every program
    // reads it back through the same provider.
    public class ConnectionStringProviderTests
    {
        /// <summary>
        /// A null value leaves the key without a value, which is enough for a provider that only
        /// encrypts.
        /// </summary>
        private static ConnectionStringProvider ProviderOf(string? value) => new(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ConnectionStrings:SqlConnection"] = value })
            .Build());

        [Fact]
        public void Reads_back_what_the_installer_wrote_and_the_file_holds_no_plain_text()
        {
            const string connectionString = "Host=127.0.0.1;Username=melvevia;Password=secret;Database=melvevia";

            var written = ProviderOf(null).Encrypt(connectionString);

            Assert.DoesNotContain("secret", written);
            Assert.Equal(connectionString, ProviderOf(written).GetConnectionString());
        }
    }
}
