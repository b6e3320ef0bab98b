/*
 * Google connection settings on top of IConnectionSettingsDto: domain, key file paths, service
 * account email and the chosen GoogleAuthenticationMethod.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Web.API.DTO.Connections;

public interface IGoogleSettingsDto : IConnectionSettingsDto
{
    public string DomainName { get; set; }
    public string JsonKeyPath { get; set; }
    public string PrivateKeyPath { get; set; }
    public GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }
    public string ServiceAccountEmailAddress { get; set; }
}
