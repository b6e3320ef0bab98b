using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.ConfigurationModels.Connections;

/// <summary>
/// The stored settings of a connection that signs in to Google with a service account key.
/// </summary>
public interface IConnectionDetailsGoogleModel
{
    string DomainName { get; set; }

    string PrivateKeyPath { get; set; }

    string JsonKeyPath { get; set; }

    GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }

    string ServiceAccountEmailAddress { get; set; }
}
