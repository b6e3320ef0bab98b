/*
 * Attribute deriving from ConfigurationAttribute that adds no members of its own.
 */
namespace MelveVia.Migrate.Migration.Core;

public class MaasSettingsAttribute : ConfigurationAttribute
{
    #region Constructor
    public MaasSettingsAttribute()
        : base()
    {
    }
    #endregion
}
