namespace MelveVia.Migrate.Migration.SharePoint
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using MelveVia.Migrate.Common;
    using MelveVia.Migrate.Migration.Core;
    using MelveVia.Migrate.Migration.SharePoint.Common;

    /// <summary>
    /// Multiple parent duplicate item resolver for SharePoint.
    /// </summary>
    public class SharePointMultipleParentDuplicateItemResolver : MultipleParentDuplicateItemResolver
    {
        /// <summary>
        /// These are checked as non-empty in the constructor and used to look up imported items.
        /// </summary>
        private readonly Guid listId;
        private readonly string userId;

        /// <summary>
        /// Initializes a new instance of the <see cref="SharePointMultipleParentDuplicateItemResolver"/> class.
        /// </summary>
        /// <param name="foldermap">Dictionary with folders from the import profile along with its identifier as key.</param>
        /// <param name="configuration">Melvevia configuration.</param>
        /// <param name="listId">SharePoint document library identifier (list GUID).</param>
        /// <param name="userId">Target user id.</param>
        public SharePointMultipleParentDuplicateItemResolver(Dictionary<string, InternalDocument> foldermap, Configuration configuration, Guid listId, string userId)
            : base(foldermap, configuration)
        {
            // An empty GUID or an empty user id is rejected before any lookup can run.
            ThrowIf.Argument.IsEmpty(listId, nameof(listId));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            // These also set the base class fields directly after the base constructor has run.
            _foldermap = foldermap;
            _configuration = configuration;
            this.listId = listId;
            this.userId = userId;
        }

        /// <inheritdoc/>
        public override List<PathInternalDocument> MapDestinationToSourceIfExists(List<PathInternalDocument> duplicatePathsDocuments)
        {
            ThrowIf.Argument.IsNull(duplicatePathsDocuments, nameof(duplicatePathsDocuments));

            var originalSource = new List<PathInternalDocument>();
            var notfound = new List<PathInternalDocument>();
            // Each lookup writes the found item into the one variable.
            var item = new InternalSharePointItemImport();
            foreach (var duplicateOriginalLocationItem in duplicatePathsDocuments)
            {
                if (InternalSharePointItemImportHelper.TryGetItemByOriginalLocationOrDocumentId(
                    _configuration,
                    userId,
                    duplicateOriginalLocationItem.Document.OriginalLocation,
                    this.listId,
                    out item))
                {
                    // A found item must have a Path. Without one, the target name cannot be
                    // derived, so the method throws.
                    if (item?.Path == null)
                    {
                        throw new SharePointImporterException($"InternalSharePointItemImport doc/{duplicateOriginalLocationItem.Document.Id} is missing Path.");
                    }

                    // Empty segments are removed, so leading, trailing and doubled slashes do not
                    // produce empty parts.
                    var parts = item.Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    if (!parts.Any())
                    {
                        throw new SharePointImporterException($"The path is empty.");
                    }

                    var fileName = parts.Last();
                    duplicateOriginalLocationItem.Document.Title = fileName;
                    duplicateOriginalLocationItem.Document.FileName = fileName;
                    // For example, "/lib/a/file.txt" gives parts lib, a and file.txt. Skip(1)
                    // drops "lib", and the result is "a/!/file.txt".
                    duplicateOriginalLocationItem.Path = string.Join("/!/", parts.Skip(1).Take(parts.Length - 2)) + "/!/" + fileName;
                    duplicateOriginalLocationItem.Path = duplicateOriginalLocationItem.Path.EnsureStartsWithSlash();
                    originalSource.Add(new PathInternalDocument(duplicateOriginalLocationItem.Path, duplicateOriginalLocationItem.Document));
                }
                else
                {
                    notfound.Add(new PathInternalDocument(duplicateOriginalLocationItem.Path, duplicateOriginalLocationItem.Document));
                }
            }

            // Unresolved items are placed after all resolved ones, whatever their order in the
            // input.
            originalSource.AddRange(notfound);
            return originalSource;
        }
    }
}
