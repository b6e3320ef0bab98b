namespace MelveVia.Migrate.Migration.Core;

/// <summary>
///     Marks a configuration property as applying to SharePoint on Premise.Export.
/// </summary>
public class SharePointOnPremiseExportSettingAttribute : ConfigurationAttribute
{
    public SharePointOnPremiseExportSettingAttribute()
    {
    }
}
