using System.Collections.Concurrent;
using System.Net;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Coop;
using MelveVia.Migrate.Migration.Google;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Requests;
using Google.GData.Extensions.Apps;
using NLog;

namespace MelveVia.Migrate.Migration.Google;
using Label = global::Google.Apis.Gmail.v1.Data.Label;

/// <summary>
/// Creates mail labels and applies them to migrated messages.
/// </summary>
internal sealed class GmailLabelsManager : IGmailLabelsManager
{
    private readonly Configuration _configuration;
    private readonly UserConfiguration _userConfiguration;
    private readonly GmailService _gmailService;
    private readonly string _userEmail;
    private readonly IRetryExecuter _retryExecuter;
    private static readonly Logger Logger = LogManager.GetLogger("GmailLabelsManager");
    /// <summary>
    /// Per instance, so per mailbox. Each label name gets at most one dictionary refresh, however many
    /// messages ask for it.
    /// </summary>
    private readonly ConcurrentHashSet<string> LabelNotFoundRefreshedByLabelName = new();
    /// <summary>
    /// Per instance, so each mailbox has its own name-to-id cache. Keys match ignoring
    /// case, so "Work" and "WORK" map to one id.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> Labels = new(StringComparer.OrdinalIgnoreCase);
    private static readonly object LockObject = new();

    internal static readonly string[] ReservedLabelNames =
    {
        "INBOX", "SPAM", "TRASH", "CHAT", "UNREAD", "STARRED", "IMPORTANT", "SENT", "DRAFT",
        "CATEGORY_PERSONAL", "CATEGORY_SOCIAL", "CATEGORY_PROMOTIONS", "CATEGORY_UPDATES", "CATEGORY_FORUMS",
        "ARCHIVE", "MIGRATED", "ARCHIVED", "READ", "ALL MAIL", "ALLMAIL", "YELLOW_STAR"
    };

    /// <summary>
    /// Initializes a new instance of the <see cref="GmailLabelsManager"/> class.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <param name="userConfiguration">The user configuration.</param>
    /// <param name="gmailService">The gmail service.</param>
    /// <param name="userEmail">The user email the service is for.</param>
    public GmailLabelsManager(Configuration configuration, UserConfiguration userConfiguration, GmailService gmailService,
            string userEmail)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
        ThrowIf.Argument.IsNull(gmailService, nameof(gmailService));
        // An empty email is rejected up front, because every API request is addressed to this
        // user.
        ThrowIf.Argument.IsEmpty(userEmail, nameof(userEmail));

        _configuration = configuration;
        _userConfiguration = userConfiguration;
        _gmailService = gmailService;
        _userEmail = userEmail;
        _retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(100, 250, 10000));
    }

    /// <summary>
    /// Init and load labels from mailbox into dictionary
    /// </summary>
    /// <param name="statistics">User statistics operations instance.</param>
    public void InitLabels(IUserStatistics statistics = null)
    {
        // Anything other than a mailbox returns without loading, so the cache stays as it was.
        if (_userConfiguration.ObjectType != UserType.Mailbox)
        {
            return;
        }

        statistics?.UpdateStatus("Checking labels");
        try
        {
            _retryExecuter.Execute(
                () =>
                {
                    var response = _gmailService.Users.Labels.List(_userEmail)
                            .ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1, false,
                                    ScopeMessageType.Mail, new List<HttpStatusCode> { HttpStatusCode.BadRequest });

                    // If response or Labels is null, throw exception
                    if (response?.Labels == null)
                    {
                        Logger.Error("Unable to list users labels. The response for users.labels.list is null");
                        throw new GoogleImporterException("Unable to list users labels. The response for users.labels.list is null");
                    }

                    Logger.Debug("Gmail API: Retrieved {LabelCount} existing labels from Gmail for user={UserEmail}", response.Labels.Count, _userEmail);

                    foreach (var gmailLabel in response.Labels)
                    {
                        if (gmailLabel == null)
                        {
                            Logger.Trace("Label is null");
                            continue;
                        }

                        var labelName = StringUtil.NormalizeSpaces(gmailLabel.Name);

                        // This only logs. Such labels are still added to the cache.
                        if (labelName.IndexOf("INVALID", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            Logger.Warn("Gmail API: Found potentially unexpected label - Name='{LabelName}', Id='{LabelId}', Type='{LabelType}'", gmailLabel.Name, gmailLabel.Id, gmailLabel.Type);
                        }

                        // When two listed labels collapse to the same key after space
                        // normalization or case folding, the first id listed is kept.
                        if (!Labels.ContainsKey(labelName))
                        {
                            Labels.TryAdd(labelName, gmailLabel.Id);
                            Logger.Debug("Existing label. {LabelName} (ID: {LabelId}, Type: {LabelType})", labelName, gmailLabel.Id, gmailLabel.Type);
                        }
                    }
                },
                "GMail API List Labels Import",
                false);
        }
        catch (GoogleScopeException)
        {
            // Let scope exceptions propagate to caller for proper diagnostic logging
            throw;
        }
        catch (Exception exception)
        {
            Logger.Warn("Unable to list users labels. {ExMessage}", exception.Message);
            // The error is logged and then rethrown, so a failed load still stops the caller.
            throw;
        }

        statistics?.UpdateStatus("Importing Mail");
    }

    /// <summary>
    /// Wrapper around label create to ensure the current instance is a mailbox.
    /// </summary>
    /// <param name="labelName">The label name to create.</param>
    /// <returns>The Gmail label generated</returns>
    public Label CreateLabel(string labelName)
    {
        ThrowIf.Argument.IsEmpty(labelName, nameof(labelName));

        Logger.Debug("Gmail API: Creating label with name='{LabelName}' for user={UserEmail}", labelName, _userEmail);

        var newGmailLabel = new Label
        {
            Name = labelName
        };

        var request = _gmailService.Users.Labels.Create(newGmailLabel, _userEmail);
        // A Conflict response comes back as null rather than an exception. Callers treat null as
        // "may already exist" and refresh the cache.
        var response = request.ExecuteWithRetry(_configuration,
                new List<HttpStatusCode> { HttpStatusCode.Conflict }, behaviour: ReturnBehaviour.Null);

        if (response is not null)
        {
            Logger.Debug("Gmail API: Label creation response - Id='{LabelId}', Name='{LabelName}', Type='{LabelType}'",
                response.Id, response.Name, response.Type);
        }
        else
        {
            Logger.Debug("Gmail API: Label creation returned null (likely conflict) for name='{LabelName}'", labelName);
        }

        return response;
    }

    /// <summary>
    /// Re-init the label dictionary because the label was not found.
    /// </summary>
    /// <param name="labelName">The Label name to test for.</param>
    /// <param name="labelIds">The Gmail Label ids so far.</param>
    /// <returns>True if the label should be added to the label ids.</returns>
    public bool RefreshLabelDictionary(string labelName, HashSet<string> labelIds)
    {
        bool result = false;
        // Add returns false when the name is already in the set. A second miss on the same name
        // skips the reload and reports that nothing was added.
        if (!LabelNotFoundRefreshedByLabelName.Add(labelName))
        {
            Logger.Trace("Have already tried to refresh the Labels dictionary for {LabelName}", labelName);
            return false;
        }

        // A thread joining itself with a timeout just blocks for about one second. That gives a
        // label created elsewhere time to show up in the list before it is reloaded.
        Thread.CurrentThread.Join(1000);
        // This reloads only entries not yet cached. Ids already in Labels are never replaced.
        InitLabels();

        if (Labels.TryGetValue(labelName, out var newLabelId))
        {
            Logger.Debug("Adding label {LabelMapLabelName}/'{LabelName}' to message after dictionary refresh. Total number of dictionary refreshes done: {LabelsRetriedRefreshCount}.", newLabelId, labelName, LabelNotFoundRefreshedByLabelName.Count);
            labelIds.Add(newLabelId!);
            result = true;
        }
        else
        {
            Logger.Debug($"Refresh of labels dictionary did not load label {{LabelName}}. Total number of dictionary refreshes done: {{LabelsRetriedRefreshCount}}.", labelName, LabelNotFoundRefreshedByLabelName.Count);
        }

        return result;
    }

    /// <summary>
    /// Sorts labels by depth in the nested label tree
    /// </summary>
    /// <param name="labels">Labels to be sorted</param>
    /// <returns>List of sorted labels</returns>
    public static List<string> SortLabelsByDepth(List<string> labels)
    {
        ThrowIf.Argument.IsNull(labels, nameof(labels));

        // Reserved names are removed by exact, case-sensitive match. The rest are ordered by
        // segment count and then by name, so parents come before children. Example: ["B/C", "A",
        // "INBOX"] becomes ["A", "B/C"]. A null entry counts as depth 0 and sorts first.
        return labels
                .Where(change => !ReservedLabelNames.Contains(change))
                .OrderBy(label => label?.Split('/').Length ?? 0)
                .ThenBy(label => label)
                .ToList();
    }

    /// <summary>
    /// Get appropriate labels for Google message. Create a new label if corresponding does not exists yet.
    /// </summary>
    /// <param name="gmailMessage">Gmail message for which it tries to assign a label.</param>
    public void ApplyLabels(GMailMessage gmailMessage)
    {
        // LockObject is static, so labels are applied one message at a time across all instances.
        // This keeps the create-then-cache steps from racing on the shared dictionary.
        lock (LockObject)
        {
            var labelIds = new HashSet<string>();
            foreach (var labelElement in gmailMessage.MailItem.Labels)
            {
                // There is a feature on Google API that will allow the use of nested label paths.
                // For example, the label "Label 1/Label 1.1/Label 1.1.1" would create the labels "Label 1" and "Label 1/Label 1.1/Label 1.1.1" so the user might not want (or even be able)
                // to create sub-folders. So, we need to create the actual folder to hold the messages.
                var labelName = StringUtil.NormalizeSpaces(labelElement.LabelName);
                // Only the first label of the path that is found or created goes on the message.
                // Parent labels touched later on are created but never attached.
                var processingParents = false;
                var stopProcessing = false;
                do
                {
                    if (!string.IsNullOrEmpty(labelName))
                    {
                        var steps = labelName.Split('/');
                        if (ArrayUtilities.HasElements(steps) && ReservedLabelNames.Contains(steps[0].ToUpperInvariant()))
                        {
                            // A reserved first segment gets "_" appended. Only uppercase entries
                            // are compared, so the match ignores case. Examples: "Inbox/Work"
                            // becomes "Inbox_/Work", and plain "SPAM" becomes "SPAM_/", which the
                            // trim turns into "SPAM_".
                            labelName = $"{steps[0]}_/{string.Join("/", steps.Skip(1))}".Trim('/');
                        }

                        if (Labels.TryGetValue(labelName, out var labelId))
                        {
                            if (!processingParents)
                            {
                                Logger.Debug("Adding label {LabelMapLabelName}/'{LabelName}' to message", labelId, labelName);
                                labelIds.Add(labelId);
                            }

                            // Once the name is found, the walk stops. An existing label is taken
                            // to have its parents in place already.
                            labelName = null;
                        }
                        else
                        {
                            try
                            {
                                Logger.Debug("Creating label '{LabelName}", labelName);
                                // The label did not exist and now we need to add it to the map.
                                var createdLabel = CreateLabel(labelName);

                                if (createdLabel is not null)
                                {
                                    Labels.TryAdd(labelName, createdLabel.Id);

                                    if (!processingParents)
                                    {
                                        Logger.Debug("Adding label {LabelId}/'{LabelName}' to message", createdLabel.Id, labelName);
                                        labelIds.Add(createdLabel.Id);
                                    }
                                }
                                else if (!RefreshLabelDictionary(labelName, labelIds))
                                {
                                    // This should never happen, but if it were to then the folder would not be imported into Google With a valid label
                                    Logger.Warn($"Unable to add label due to conflict '{{LabelName}}'", labelName);
                                    // This ends the walk for this label element only. Other labels
                                    // on the message are still processed.
                                    stopProcessing = true;
                                }

                                // Set even when creation returned null and the refresh found the
                                // label. Every later pass then handles parents only.
                                processingParents = true;
                            }
                            catch (GoogleScopeException)
                            {
                                throw;
                            }
                            catch (Exception exception)
                            {
                                // The error is logged and not rethrown. labelName stays set, so
                                // the walk goes on to the parent when parent creation is enabled.
                                Logger.Error("Unable to add label '{LabelName}'. {ExMessage}", labelName, exception.Message);
                            }
                        }
                    }

                    if (labelName != null)
                    {
                        // Without either folder setting, the loop stops after the leaf label, and
                        // no parents are created.
                        if (!CreateAllFolderLabels())
                        {
                            break;
                        }

                        var index = labelName.LastIndexOf("/", StringComparison.Ordinal);
                        // Strips one level per pass, for example "A/B/C" to "A/B" to "A" to null.
                        // The null ends the loop.
                        labelName = index != -1 ? labelName[..index] : null;
                    }
                }
                while (!stopProcessing && !string.IsNullOrEmpty(labelName));
            }

            // Now, let's add all the labels to the message.
            gmailMessage.MailItem.Labels.Clear();
            // A label id that fails the format check is only logged. It is still added to the
            // message.
            foreach (var labelId in labelIds)
            {
                // Validate label ID format before adding to message
                // Valid formats: "Label_xxxx" (user labels) or reserved names (INBOX, SENT, etc.)
                if (!labelId.StartsWith("Label_") && !IsReservedLabelId(labelId))
                {
                    Logger.Warn("ApplyLabels: WARNING - Label '{LabelId}' does not look like a valid Gmail label ID. Expected format: 'Label_xxx' for user labels or system labels (INBOX, SENT, etc.). This may cause Gmail to create INVALID_LABEL.", labelId);
                }
                gmailMessage.MailItem.Labels.Add(new LabelElement(labelId));
            }
        }
    }

    /// <summary>
    /// Checks if a label ID is a reserved Gmail system label.
    /// </summary>
    /// <param name="labelId">The label ID to check.</param>
    /// <returns>True if the label ID is a reserved system label.</returns>
    private static bool IsReservedLabelId(string labelId)
    {
        // This list is separate from ReservedLabelNames and smaller. It is used only to tell
        // system label ids apart in the format warning.
        var upperId = labelId.ToUpperInvariant();
        var reservedLabels = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "INBOX", "SENT", "DRAFT", "TRASH", "SPAM", "STARRED", "UNREAD", "IMPORTANT", "CHAT",
            "CATEGORY_PERSONAL", "CATEGORY_SOCIAL", "CATEGORY_PROMOTIONS", "CATEGORY_UPDATES", "CATEGORY_FORUMS"
        };
        return reservedLabels.Contains(upperId);
    }

    /// <summary>
    /// Wrapper for folder create multiplicator.
    /// </summary>
    /// <returns></returns>
    private bool CreateAllFolderLabels()
    {
        // Either setting turns on creation of every parent label along a nested path.
        return _configuration.CreateAllFolderLabels || _configuration.ArchiveFolderStructure;
    }
    #region Label Cache Validation Methods

    /// <summary>
    /// Ensures that the label cache is populated before using it.
    /// </summary>
    private void EnsureCacheReady()
    {
        // This loads only when the cache is entirely empty. A cache that is populated but stale is
        // not reloaded here.
        if (Labels.IsEmpty)
        {
            Logger.Debug("Label cache is empty, initializing labels");
            InitLabels();
        }
    }

    /// <summary>
    /// Validates a label name against the Gmail length limit.
    /// Returns an error message, or null when the name is valid.
    /// </summary>
    private string ValidateAndSanitizeLabelName(string labelName)
    {
        return LabelNameValidator.ValidateLength(labelName);
    }

    /// <summary>
    /// Sanitizes label names that conflict with Gmail reserved label names.
    /// Appends _/ to reserved names (INBOX, SPAM, etc.) to prevent conflicts.
    /// </summary>
    /// <param name="labelName">The label name to sanitize</param>
    /// <returns>The sanitized label name</returns>
    private string SanitizeReservedLabelName(string labelName)
    {
        if (string.IsNullOrEmpty(labelName))
        {
            return labelName;
        }

        var steps = labelName.Split('/');
        if (ArrayUtilities.HasElements(steps) && ReservedLabelNames.Contains(steps[0].ToUpperInvariant()))
        {
            var sanitized = $"{steps[0]}_/{string.Join("/", steps.Skip(1))}".Trim('/');
            Logger.Debug("Sanitized reserved label name '{OriginalName}' to '{SanitizedName}'", labelName, sanitized);
            return sanitized;
        }

        return labelName;
    }

    /// <summary>
    /// Normalizes kebab-case to space-separated for comparison.
    /// Converts '-' to spaces and splits by '/' to preserve hierarchy.
    /// </summary>
    /// <param name="labelName">The label name to normalize</param>
    /// <returns>The normalized label name with spaces instead of hyphens</returns>
    private static string NormalizeForComparison(string labelName)
    {
        if (string.IsNullOrEmpty(labelName))
        {
            return string.Empty;
        }

        // Split by '/' to preserve hierarchy
        var steps = labelName.Split('/');
        for (var i = 0; i < steps.Length; i++)
        {
            // Replace '-' with ' ' and normalize spaces within each step
            steps[i] = string.Join(" ", steps[i].Replace('-', ' ').ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }

        return string.Join("/", steps);
    }

    /// <summary>
    /// Detects Gmail separator conflicts (-, _, ., :) by comparing normalized names.
    /// </summary>
    private string DetectSeparatorConflict(string labelName)
    {
        var normalizedName = NormalizeForComparison(labelName);

        foreach (var existing in Labels.Keys)
        {
            // A name equal to itself ignoring case is skipped, so a label is never reported as
            // conflicting with its own cache entry.
            if (!string.Equals(existing, labelName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(NormalizeForComparison(existing), normalizedName, StringComparison.Ordinal))
            {
                return existing;
            }
        }
        return null;
    }

    /// <summary>
    /// Normalizes a label name for comparison, treating '/' and '-' as spaces and collapsing repeated spaces.
    /// </summary>
    private static string NormalizeSpacesAroundDots(string labelName)
    {
        if (string.IsNullOrEmpty(labelName))
        {
            return string.Empty;
        }

        // Replace '/' and '-' with ' ' to normalize hierarchy separators
        var normalized = labelName.Replace('/', ' ').Replace('-', ' ').ToLowerInvariant();
        // Normalize multiple spaces to single space
        return string.Join(" ", normalized.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>
    /// Detects space normalization conflicts by comparing names with separators and spaces normalized.
    /// </summary>
    private string DetectSpaceNormalizationConflict(string labelName)
    {
        var normalizedName = NormalizeSpacesAroundDots(labelName);

        foreach (var existing in Labels.Keys)
        {
            if (!string.Equals(existing, labelName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(NormalizeSpacesAroundDots(existing), normalizedName, StringComparison.Ordinal))
            {
                return existing;
            }
        }
        return null;
    }

    /// <summary>
    /// Deduplicates a label name by appending an incremental suffix to avoid conflicts.
    /// Uses base-name truncation so the final result fits within 225 characters:
    /// " (N)" or " (uuid)" length is reserved before truncating the original name.
    /// Attempts (1)–(100) first, then falls back to a UUID suffix.
    /// </summary>
    /// <param name="originalLabelName">The original label name that conflicts</param>
    /// <returns>The deduplicated label name (guaranteed ≤ 225 chars)</returns>
    private string DeduplicateLabelName(string originalLabelName)
    {
        const int maxLabelLength = 225;

        // Built once, so each candidate is checked against the same snapshot of the cache using
        // the same normalization as the conflict check.
        var normalizedSet = new HashSet<string>(
            Labels.Keys.Select(NormalizeSpacesAroundDots),
            StringComparer.Ordinal);

        // Attempt incremental suffixes (1)-(100), checking for conflicts after each candidate
        for (var suffix = 1; suffix <= 100; suffix++)
        {
            var candidateSuffix = $" ({suffix})";
            // Truncate BEFORE appending so the total never exceeds maxLabelLength
            var maxBase = maxLabelLength - candidateSuffix.Length;
            var baseName = originalLabelName.Length > maxBase
                ? originalLabelName.Substring(0, maxBase)
                : originalLabelName;
            var candidate = baseName + candidateSuffix;

            // Candidates are compared after normalization. A numbered name that only differs in
            // separators from an existing label is therefore also rejected.
            if (!normalizedSet.Contains(NormalizeSpacesAroundDots(candidate)))
            {
                return candidate;
            }
        }

        // Ultimate fallback: UUID suffix
        var uuidSuffix = $" ({Guid.NewGuid():N})";
        // A "N"-format Guid is 32 hex characters, so the suffix is 35 and the base at most 190.
        var uuidMaxBase = maxLabelLength - uuidSuffix.Length;
        var uuidBase = originalLabelName.Length > uuidMaxBase
            ? originalLabelName.Substring(0, uuidMaxBase)
            : originalLabelName;
        var uuidCandidate = uuidBase + uuidSuffix;

        if (!normalizedSet.Contains(NormalizeSpacesAroundDots(uuidCandidate)))
        {
            return uuidCandidate;
        }

        // Extremely unlikely second UUID
        return uuidBase + $" ({Guid.NewGuid():N})";
    }

    /// <summary>
    /// Gets or creates a label ID for the specified label name.
    /// This is the core method that ensures label names are converted to Gmail label IDs.
    /// </summary>
    /// <param name="labelName">The label name to get or create an ID for</param>
    /// <param name="userEmail">The user email the label is for</param>
    /// <returns>The Gmail label ID, or null if operation failed</returns>
    public string GetOrCreateLabelId(string labelName, string userEmail)
    {
        var result = GetOrCreateLabelIdWithOutcome(labelName, userEmail);
        return result.LabelId;
    }

    private (string LabelId, string DeduplicatedName, bool Created) GetOrCreateLabelIdWithOutcome(string labelName, string userEmail)
    {
        ThrowIf.Argument.IsEmpty(labelName, nameof(labelName));
        ThrowIf.Argument.IsEmpty(userEmail, nameof(userEmail));

        // Ensure cache is ready
        EnsureCacheReady();

        // Keep the original name for comparison
        var originalLabelName = labelName;

        // Normalize spaces and sanitize (no truncation yet)
        labelName = StringUtil.NormalizeSpaces(labelName);
        labelName = SanitizeReservedLabelName(labelName);
        // An ordinal comparison, so a change in spacing or case-preserving sanitizing counts as
        // modified. The new name is returned only in that case, and null otherwise.
        var wasModified = !string.Equals(originalLabelName, labelName, StringComparison.Ordinal);

        try
        {
            // 1. Check if label already exists
            if (Labels.TryGetValue(labelName, out var existingLabelId))
            {
                Logger.Debug("Found existing label {LabelName} with ID {LabelId}", labelName, existingLabelId);
                // Created is false because the label was already in the cache.
                return (existingLabelId, wasModified ? labelName : null, false);
            }

            // 2. Try to create new label
            Logger.Debug("Creating new label {LabelName}", labelName);
            var newLabel = CreateLabel(labelName);

            if (newLabel != null)
            {
                Labels.TryAdd(labelName, newLabel.Id);
                Logger.Debug("Created label {LabelName} with ID {LabelId}", labelName, newLabel.Id);
                return (newLabel.Id, wasModified ? labelName : null, true);
            }

            // 3. Label creation returned null (might be due to Gmail automatically creating the label)
            Logger.Debug("CreateLabel returned null for {LabelName}, refreshing label dictionary", labelName);

            // 4. Try to refresh and find the label
            var refreshedLabelIds = new HashSet<string>();
            // The refresh adds at most one id to the empty set, so First is that id.
            if (RefreshLabelDictionary(labelName, refreshedLabelIds) && refreshedLabelIds.Any())
            {
                var foundLabelId = refreshedLabelIds.First();
                Logger.Debug("Found label {LabelName} after refresh with ID {LabelId}", labelName, foundLabelId);
                // Created is false because the label appeared through the reload, not through this
                // call.
                return (foundLabelId, wasModified ? labelName : null, false);
            }

            // 5. Check for separator conflicts (hyphen/slash vs space)
            var conflictingName = DetectSeparatorConflict(labelName) ?? DetectSpaceNormalizationConflict(labelName);
            if (conflictingName != null)
            {
                Logger.Warn("Detected Gmail separator conflict: '{LabelName}' conflicts with existing '{ConflictingName}'. Creating with deduplicated name.",
                    labelName, conflictingName);

                // 6. Deduplicate and create
                var deduplicatedName = DeduplicateLabelName(labelName);
                // The deduplicated name goes through CreateLabel without another reserved-name or
                // length check.
                var dedeupulatedLabel = CreateLabel(deduplicatedName);
                if (dedeupulatedLabel is not null)
                {
                    // Cached under the deduplicated name, not the requested one. A later lookup of
                    // the original name will miss the cache again.
                    Labels.TryAdd(deduplicatedName, dedeupulatedLabel.Id);
                    Logger.Info("Created deduplicated label '{DeduplicatedName}' with ID {LabelId} (original: '{LabelName}')",
                            deduplicatedName, dedeupulatedLabel.Id, labelName);
                    // Return the deduplicated name so the caller updates the label tree
                    return (dedeupulatedLabel.Id, deduplicatedName, true);
                }

                // Safety net: deduplication also failed
                Logger.Warn("Failed to create deduplicated label '{DeduplicatedName}' for original '{LabelName}'", deduplicatedName, labelName);
            }
        }
        catch (Exception ex)
        {
            // Every exception is logged here, including scope exceptions, and ends in the null
            // result below.
            Logger.Error(ex, "Failed to get or create label {LabelName}", labelName);
        }

        // A null id means the label was neither found nor created. CreateFolder turns this into a
        // failed result.
        return (null, null, false);
    }

    public FolderOperationResult CreateFolder(string rawPath)
    {
        if (string.IsNullOrWhiteSpace(rawPath))
        {
            Logger.Warn("Cannot create folder - folder path is null or empty");
            // Whitespace-only paths are rejected here along with null and empty ones.
            return FolderOperationResult.Failed("Folder path is null or empty");
        }

        var labelName = rawPath;

        Logger.Debug("Creating Gmail label (folder): {LabelName}", labelName);

        // The length check runs before any API call, so names that are too long never reach the
        // service.
        var validationError = ValidateAndSanitizeLabelName(labelName);
        if (validationError != null)
        {
            return FolderOperationResult.Failed(validationError);
        }

        try
        {
            var result = GetOrCreateLabelIdWithOutcome(labelName, _userEmail);
            // An empty id is treated the same as null.
            if (string.IsNullOrEmpty(result.LabelId))
            {
                return FolderOperationResult.Failed("GetOrCreateLabelId returned null");
            }

            Logger.Debug("Successfully created/retrieved label {LabelName} with ID {LabelId} (created: {Created})", labelName, result.LabelId, result.Created);
            // registeredPath is null unless the name was changed by sanitizing or deduplication.
            // Only then does the caller need to record a new path.
            return FolderOperationResult.Succeeded(result.LabelId, actualLabelPath: result.DeduplicatedName, created: result.Created);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to create Gmail label: {LabelName}", labelName);
            return FolderOperationResult.Failed(ex.Message);
        }
    }

    #endregion
}
