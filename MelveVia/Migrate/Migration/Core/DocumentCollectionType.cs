namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// How migrated documents are grouped into collections (folders) at the destination.
    /// </summary>
    public enum DocumentCollectionType
    {
        None,
        All,
        Common,
        CommonByPath,
        ByPath,
        CollectionIdPerFolder,
        SingleCollectionIdForAll,
        PersonalOnlyDrive,
        NtfsPermissionsLess,
        NtfsPermissionsPublishToUsers
    }
}
