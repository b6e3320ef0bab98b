/*
 * Manages Gmail labels: initializing with optional statistics, creating labels, refreshing the
 * label dictionary against a set of ids, applying labels to a message, resolving names to ids, and
 * creating folders by path.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Coop;
using Google.Apis.Gmail.v1.Data;

namespace MelveVia.Migrate.Migration.Google;
using Label = global::Google.Apis.Gmail.v1.Data.Label;

public interface IGmailLabelsManager
{
    void InitLabels(IUserStatistics statistics = null);
    
    Label CreateLabel(string labelName);

    bool RefreshLabelDictionary(string labelName, HashSet<string> gmailLabelIds);

    void ApplyLabels(GMailMessage message);

    string GetOrCreateLabelId(string labelName, string userEmail);

    FolderOperationResult CreateFolder(string folderPath);
}
