/*
 * Declares a provider that lists, as PlatformDto items, the platforms available for a given
 * PlatformConnectionType.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.DTO;
using System.Collections.Generic;

namespace MelveVia.Web.API.Helpers.Services;

public interface IConnectionPlatformsProvider
{
    IEnumerable<PlatformDto> GetConnectionPlatforms(PlatformConnectionType connectionType);
}
