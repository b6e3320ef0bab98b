namespace MelveVia.Migrate.Migration.Box.Models;

/// <summary>
/// Roles a collaborator can hold on a folder or file, used when working out sharing permissions to
/// carry across the move.
/// </summary>
public enum BoxCollaborationRole
{
    /// <summary>
    /// Collaborator can view, download (except for Google documents), upload, edit, rename, and delete content that they own within this folder.
    /// </summary>
    Editor,

    /// <summary>
    /// Collaborator can preview, download, and comment on content, but cannot upload, edit, or move any content.
    /// Viewers cannot create collaborations.
    /// </summary>
    Viewer,

    /// <summary>
    /// Collaborator can preview content, but cannot view, download, upload, edit, or move any content.
    /// Previewers cannot create collaborations.
    /// </summary>
    Previewer,

    /// <summary>
    /// Collaborator can preview, download, upload, and edit content, but cannot move, rename, or delete content.
    /// </summary>
    Uploader,

    /// <summary>
    /// Collaborator can preview and upload content without downloading, editing, renaming, or deleting any content already in the folder.
    /// </summary>
    PreviewerUploader,

    /// <summary>
    /// Collaborator can view and download content without previewing, uploading, editing, renaming, or deleting any content already in the folder.
    /// </summary>
    ViewerUploader,

    /// <summary>
    /// Collaborator has all permissions. This role can only be changed or removed by owner or a co-owner of the folder.
    /// </summary>
    CoOwner
}
