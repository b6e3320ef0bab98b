/*
 * Pairs a configuration's Guid key with a string value.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Web.API.DTO;

public class ConfigurationShortDto
{
    public Guid Key { get; set; }

    public string Value { get; set; }
}
