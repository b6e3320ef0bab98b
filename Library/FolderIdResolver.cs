/*
 * Resolves and caches the destination identifiers for one migration user: a shared drive id plus
 * documents, top-level and orphaned folder ids. Each getter calls an injected delegate on its
 * first call and stores the result, null included, so later calls return the stored value. Every
 * folder getter passes the value from GetSharedDriveId to the destination delegate, so the shared
 * drive delegate runs at most once per instance.
 */
using MelveVia.Migrate.Migration.Core;

internal sealed class FolderIdResolver
{
    private readonly Configuration configSettings;
    private readonly UserConfiguration userConfig;
    private readonly bool hasSharedDriveIdArgument;
    private readonly Func<string?> resolveSharedDriveName;
    private readonly Func<string?, string?, string?> resolveDestinationFolderId;
    /// <summary>
    /// Each cached value has a paired flag so that a resolved null result is not treated as
    /// unresolved and looked up again on every call.
    /// </summary>
    private string? resolvedSharedDriveId;
    private bool hasResolvedSharedDriveId;
    private string? resolvedDocumentsFolderId;
    private bool hasResolvedDocumentsFolderId;
    private string? resolvedTopLevelFolderId;
    private bool hasResolvedTopLevelFolderId;
    private string? resolvedOrphanedFolderId;
    private bool hasResolvedOrphanedFolderId;

    /// <summary>
    /// Throws ArgumentNullException for a null configuration, user or delegate;
    /// hasSharedDriveIdArgument alone decides whether the shared drive delegate is ever invoked.
    /// </summary>
    public FolderIdResolver(
        Configuration configuration,
        UserConfiguration user,
        bool hasSharedDriveIdArgument,
        Func<string> resolveSharedDriveId,
        Func<string?, string?, string?> resolveDestinationId)
    {
        this.configSettings = configuration ?? throw new ArgumentNullException(nameof(configuration));
        this.userConfig = user ?? throw new ArgumentNullException(nameof(user));
        this.hasSharedDriveIdArgument = hasSharedDriveIdArgument;
        this.resolveSharedDriveName = resolveSharedDriveId ?? throw new ArgumentNullException(nameof(resolveSharedDriveId));
        this.resolveDestinationFolderId = resolveDestinationId ?? throw new ArgumentNullException(nameof(resolveDestinationId));
    }

    public string? GetSharedDriveId()
    {
        if (this.hasResolvedSharedDriveId)
        {
            return this.resolvedSharedDriveId;
        }

        // When the flag is false, null is cached without calling the delegate, so every folder
        // lookup then receives a null drive id.
        this.resolvedSharedDriveId = this.hasSharedDriveIdArgument ? this.resolveSharedDriveName() : null;
        this.hasResolvedSharedDriveId = true;
        return this.resolvedSharedDriveId;
    }

    public string? GetDocumentsDestinationId()
    {
        if (this.hasResolvedDocumentsFolderId)
        {
            return this.resolvedDocumentsFolderId;
        }

        // A null or empty documents path skips the delegate entirely and caches null as the
        // result.
        if (!string.IsNullOrEmpty(this.userConfig.DocumentsDestinationPath))
        {
            this.resolvedDocumentsFolderId =
                this.resolveDestinationFolderId(
                    FolderUtils.GenerateDestinationFolderPathId(this.userConfig.DocumentsDestinationPath),
                    this.GetSharedDriveId());
        }

        this.hasResolvedDocumentsFolderId = true;
        return this.resolvedDocumentsFolderId;
    }

    public string? GetTopLevelFolderId()
    {
        if (this.hasResolvedTopLevelFolderId)
        {
            return this.resolvedTopLevelFolderId;
        }

        // Only the presence of the top-level folder setting is checked here, but the id passed on
        // is built from both the configuration and the user settings.
        if (!string.IsNullOrEmpty(this.configSettings.SharePointTopLevelFolder))
        {
            this.resolvedTopLevelFolderId =
                this.resolveDestinationFolderId(
                    FolderUtils.GenerateTopLevelFolderId(this.configSettings, this.userConfig),
                    this.GetSharedDriveId());
        }

        this.hasResolvedTopLevelFolderId = true;
        return this.resolvedTopLevelFolderId;
    }

    public string? GetOrphanedFolderId()
    {
        if (this.hasResolvedOrphanedFolderId)
        {
            return this.resolvedOrphanedFolderId;
        }

        // There is no precondition here, so the first call always invokes the delegate with this
        // fixed key.
        this.resolvedOrphanedFolderId =
            this.resolveDestinationFolderId("orphaned_folder_id", this.GetSharedDriveId());
        this.hasResolvedOrphanedFolderId = true;
        return this.resolvedOrphanedFolderId;
    }
}
