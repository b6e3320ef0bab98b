using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.Connections.ParameterModels;

/// <summary>
/// The settings of a connection that signs in to Google with a service account key.
/// </summary>
public interface IGoogleSettingsParams : IPlatformConnectionSettingsParams
{
    string DomainName { get; set; }

    string? JsonKeyPath { get; set; }

    string? PrivateKeyPath { get; set; }

    GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }

    string ServiceAccountEmail { get; set; }
}
