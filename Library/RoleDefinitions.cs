/// <summary>
/// Holds seven deployment roles, built once when the class is first used. Each role is keyed by the
/// same resource string it carries as its RoleId, so a lookup by a role's id returns that role.
/// Every field is read through ResourceStrings.GetString, and the first role is the only one marked
/// Hidden. The first role's Type and the fifth role's RoleOrder read the same resource id. The
/// dictionary uses the default case-sensitive comparer. Because the initializer adds entries one by
/// one, two keys resolving to the same string would make the type's initialization throw.
/// </summary>
internal static class RoleDefinitions
{
    internal static readonly System.Collections.Generic.Dictionary<string, MelveVia.Migrate.Migration.SharePoint.DeploymentManifest.DeploymentRole> DeploymentRoles = new System.Collections.Generic.Dictionary<string, MelveVia.Migrate.Migration.SharePoint.DeploymentManifest.DeploymentRole>()
        {
            { ResourceStrings.GetString(1346602085), new MelveVia.Migrate.Migration.SharePoint.DeploymentManifest.DeploymentRole() 
                {
                    PermMask = ResourceStrings.GetString(1346602006), 
                    RoleId = ResourceStrings.GetString(1346602085), 
                    Title = ResourceStrings.GetString(1346602041), 
                    Description = ResourceStrings.GetString(1346602204), 
                    Type = ResourceStrings.GetString(1346602239), 
                    RoleOrder = ResourceStrings.GetString(1346602231), 
                    Hidden = true 
                } 
            },

            { ResourceStrings.GetString(1346602209), new MelveVia.Migrate.Migration.SharePoint.DeploymentManifest.DeploymentRole() 
                {
                    PermMask = ResourceStrings.GetString(1346602130), 
                    RoleId = ResourceStrings.GetString(1346602209), 
                    Title = ResourceStrings.GetString(1346602117), 
                    Description = ResourceStrings.GetString(1346602840), 
                    Type = ResourceStrings.GetString(1346602875), 
                    RoleOrder = ResourceStrings.GetString(1346602867), 
                    Hidden = false 
                } 
            },

            { ResourceStrings.GetString(1346602861), new MelveVia.Migrate.Migration.SharePoint.DeploymentManifest.DeploymentRole() 
                {
                    PermMask = ResourceStrings.GetString(1346602782), 
                    RoleId = ResourceStrings.GetString(1346602861), 
                    Title = ResourceStrings.GetString(1346602754), 
                    Description = ResourceStrings.GetString(1346602789), 
                    Type = ResourceStrings.GetString(1346603000), 
                    RoleOrder = ResourceStrings.GetString(1346602992), 
                    Hidden = false 
                } 
            },

            { ResourceStrings.GetString(1346602985), new MelveVia.Migrate.Migration.SharePoint.DeploymentManifest.DeploymentRole() 
                {
                    PermMask = ResourceStrings.GetString(1346602906), 
                    RoleId = ResourceStrings.GetString(1346602985), 
                    Title = ResourceStrings.GetString(1346602894), 
                    Description = ResourceStrings.GetString(1346602913), 
                    Type = ResourceStrings.GetString(1346602564), 
                    RoleOrder = ResourceStrings.GetString(1346602620), 
                    Hidden = false 
                } 
            },

            { ResourceStrings.GetString(1346602613), new MelveVia.Migrate.Migration.SharePoint.DeploymentManifest.DeploymentRole() 
                {
                    PermMask = ResourceStrings.GetString(1346602598), 
                    RoleId = ResourceStrings.GetString(1346602613), 
                    Title = ResourceStrings.GetString(1346602496), 
                    Description = ResourceStrings.GetString(1346602531), 
                    Type = ResourceStrings.GetString(1346602694), 
                    RoleOrder = ResourceStrings.GetString(1346602239), 
                    Hidden = false 
                } 
            },

            { ResourceStrings.GetString(1346602750), new MelveVia.Migrate.Migration.SharePoint.DeploymentManifest.DeploymentRole() 
                {
                    PermMask = ResourceStrings.GetString(1346602735), 
                    RoleId = ResourceStrings.GetString(1346602750), 
                    Title = ResourceStrings.GetString(1346602643), 
                    Description = ResourceStrings.GetString(1346602678), 
                    Type = ResourceStrings.GetString(1346601289), 
                    RoleOrder = ResourceStrings.GetString(1346601281), 
                    Hidden = false 
                } 
            },

            { ResourceStrings.GetString(1346601338), new MelveVia.Migrate.Migration.SharePoint.DeploymentManifest.DeploymentRole() 
                {
                    PermMask = ResourceStrings.GetString(1346601323), 
                    RoleId = ResourceStrings.GetString(1346601338), 
                    Title = ResourceStrings.GetString(1346601246), 
                    Description = ResourceStrings.GetString(1346601269), 
                    Type = ResourceStrings.GetString(1346601412), 
                    RoleOrder = ResourceStrings.GetString(1346601468), 
                    Hidden = false 
                } 
            }
        };
}
