namespace MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom
{
    /// <summary>
    /// These numbers must match the role definition ids used by the SharePoint client object model;
    /// NotFound (0) means no match.
    /// </summary>
    public enum RoleDefId
    {
        Contribute = 1073741827,
        Read = 1073741826,
        NotFound = 0,
        FullControl = 1073741829,
        LimitedAccess = 1073741825,
        Design = 1073741828,
        Edit = 1073741830,
        Viewer = 1073741924,

        // Other spellings the SharePoint parts (021) use for the values above.
        Reader = Read, Contributor = Contribute, Owner = FullControl, None = NotFound, GuestLimitedAccess = Viewer,

        // The SharePoint parts' own settings for a folder's inheritance, which have no role of their own.
        DisableInheritance = 1, DisableInheritancePlusDenyWrite = 2, DisableInheritancePlusDenyWriteDelete = 3,
    }
}
