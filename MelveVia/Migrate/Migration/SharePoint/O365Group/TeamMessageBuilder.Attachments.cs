using MelveVia.Migrate.Migration.Core;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group;

public partial class TeamMessageBuilder
{
    /// <summary>
    /// The migrated document a message's reference attachment points at, found by its name and its
    /// link as stored raw or encoded; null when it has not been migrated.
    /// </summary>
    private static InternalDocumentRecord? GetAttachmentDocument(Configuration configuration, string userId, string name, string contentUrl)
    {
        if (string.IsNullOrEmpty(contentUrl))
        {
            return null;
        }

        return InternalDocumentRecord.TryFindExistingMigratedDocumentByNameAndBaseOriginalLocation(configuration, userId, name,
            new List<string> { contentUrl, TeamsUrlResolver.EncodeReferenceUrl(contentUrl) });
    }
}
