using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.Connections.ParameterModels;

/// <summary>
/// The settings of a connection to a Google Workspace domain, as a request gives them.
/// </summary>
public class GoogleWorkspaceSettingsParams : IGoogleSettingsParams
{
    public string DomainName { get; set; } = string.Empty;

    public string? JsonKeyPath { get; set; }

    public string? PrivateKeyPath { get; set; }

    public GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }

    public string ServiceAccountEmail { get; set; } = string.Empty;

    public string AdminUserName { get; set; } = string.Empty;

    public bool GoogleMailLimitedScopes { get; set; }
}
