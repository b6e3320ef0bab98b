/*
 * Three string constants, each equal to its own name, available as shared key names for callers.
 */
namespace MelveVia.Migrate.Migration.Core.PowerShell
{
    public class UnifiedGroupFields
    {
        public const  string SharePointSiteUrl = "SharePointSiteUrl";
        public const  string Alias = "Alias";
        public const  string DisplayName = "DisplayName";
        
    }
}
