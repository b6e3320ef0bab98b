/*
 * One orphaned folder: its display name, its parent id, and whether the authenticated user owns
 * it.
 */
namespace MelveVia.Migrate.Migration.Google.OrphanedDocuments {
    public class OrphanedFolderData {
        public bool IsAuthenticatedUser { get; set; }

        public string FolderName { get; set; }

        public string ParentId { get; set; }
    }
}
