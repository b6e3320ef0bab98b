using MelveVia.Migrate.Migration.Core;
using HtmlAgilityPack;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using InternalChatMessage = MelveVia.Migrate.Migration.Core.InternalObjects.InternalChatMessage;

namespace MelveVia.Migrate.Migration.Google.Import.Spaces;

public static class TeamsToGoogleChatConverter
{
    private static readonly Logger _logger = LogManager.GetLogger("TeamsToGoogleChatConverter");
    private static readonly Regex WhitespaceRegex = new Regex(@"\s{2,}", RegexOptions.Compiled);
    private static readonly Regex TrailingWhitespaceRegex = new Regex(@"\s+\n", RegexOptions.Compiled);
    private static readonly Regex LeadingWhitespaceRegex = new Regex(@"\n\s+", RegexOptions.Compiled);

    /// <summary>
    /// Enhanced converter for Teams channel messages with document record integration and mention replacement
    /// </summary>
    /// <param name="message">Internal chat message from Teams</param>
    /// <param name="documentRecords">List of document records for attachment mapping</param>
    /// <param name="cachedUsersEmailAndId">User email to ID mapping for mention resolution</param>
    /// <param name="configuration">Migration configuration</param>
    /// <returns>Google Chat compatible message string</returns>
    /// <remarks>Combines message subject and body with enhanced Google Chat formatting and user mention support</remarks>
    public static string FormatTeamsChannelMessage(
        InternalChatMessage message,
        List<InternalDocumentRecord> documentRecords,
        IDictionary<string, string> cachedUsersEmailAndId,
        Configuration configuration)
    {
        ThrowIf.Argument.IsNull(message, nameof(message));
        ThrowIf.Argument.IsNull(documentRecords, nameof(documentRecords));
        ThrowIf.Argument.IsNull(cachedUsersEmailAndId, nameof(cachedUsersEmailAndId));
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));

        return FormatTeamsChannelMessageWithMentionReplacement(
            message,
            documentRecords,
            cachedUsersEmailAndId,
            configuration);
    }

    /// <summary>
    /// Formats a Teams channel message with proper mention replacement handling invalid users
    /// </summary>
    /// <param name="message">The chat message</param>
    /// <param name="documentRecords">Document records for attachments</param>
    /// <param name="cachedUsersEmailAndId">Email to user ID mapping</param>
    /// <param name="configuration">Migration configuration</param>
    /// <returns>Formatted Google Chat message with valid mentions</returns>
    private static string FormatTeamsChannelMessageWithMentionReplacement(InternalChatMessage message, List<InternalDocumentRecord> documentRecords, IDictionary<string, string> cachedUsersEmailAndId, Configuration configuration)
    {
        try
        {
            // A blank body returns an empty string even when a subject is present.
            if (message == null || string.IsNullOrWhiteSpace(message.Body))
                return string.Empty;

            // Parse HTML content
            var htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(message.Body);

            // Build and insert mentions directly into HTML BEFORE processing
            BuildMentions(message, cachedUsersEmailAndId, htmlDoc, configuration);

            // Process attachments BEFORE HTML conversion
            var attachmentsList = ProcessAttachments(htmlDoc, documentRecords);

            // Process content elements
            string cleanedBody = ProcessHtmlContent(htmlDoc.DocumentNode.OuterHtml);

            // Build final message with subject and attachments
            string finalMessage = BuildCompleteMessage(message.Subject, cleanedBody, attachmentsList);

            return finalMessage;
        }
        catch (Exception ex)
        {
            // On any failure the result is the subject plus tag-stripped body text. Mentions and
            // attachment links are dropped.
            _logger.Error($"Error formatting Teams message: {ex.Message}");

            // Fallback to subject and basic text if parsing fails
            var fallbackBody = CleanTextContent(message?.Body);
            return BuildCompleteMessage(message?.Subject, fallbackBody, new List<string>());
        }
    }

    /// <summary>
    /// Builds and inserts user mentions directly into HTML document BEFORE processing
    /// </summary>
    public static void BuildMentions(InternalChatMessage message, IDictionary<string, string> cachedUsersEmailAndId, HtmlDocument htmlDoc, Configuration configuration)
    {
        ThrowIf.Argument.IsNull(message, nameof(message));
        ThrowIf.Argument.IsNull(cachedUsersEmailAndId, nameof(cachedUsersEmailAndId));
        ThrowIf.Argument.IsNull(htmlDoc, nameof(htmlDoc));
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));

        BuildMentionsForChatMessages(message, cachedUsersEmailAndId, htmlDoc, configuration);
    }

    private static void BuildMentionsForChatMessages(InternalChatMessage message, IDictionary<string, string> cachedUsersEmailAndId, HtmlDocument htmlDoc, Configuration configuration)
    {
        // Find all mention elements using HtmlAgilityPack
        var mentionNodes = htmlDoc.DocumentNode.SelectNodes("//at[@id]");
        
        var mentionMap = new Dictionary<int, string>(); // at-id -> email
        
        // Build map from at-id to email
        if (message.Mentions != null)
        {
            foreach (var mention in message.Mentions)
            {

                if (mention.Id.HasValue)
                {
                    if (mention.Mentioned?.User?.Id != null)
                    {
                        // The stored value is Mentioned.User.Id. A later mention with the same Id
                        // overwrites an earlier one. Mentions lacking either Id never enter the
                        // map, so their <at> nodes end up in isolated groups.
                        mentionMap[mention.Id.Value] = mention.Mentioned.User.Id;
                    }
                }
            }
        }
        
        // Process each mention element using HtmlAgilityPack
        if (mentionNodes != null)
        {
            foreach (var mentionData in CollectMentionGroups(mentionNodes, mentionMap))
            {
                string userEmail = mentionData.GetEmail();
                string mentionText = mentionData.GetDisplayName();
                // CollectMentionGroups never yields a group without nodes, so First() always has
                // an element.
                var firstNode = mentionData.GetNodes().First();

                // The lookup key below is userEmail as DomainReplacer leaves it, so cache keys
                // must be in that form. Case handling follows the comparer of the dictionary
                // passed in.
                DomainReplacer.ReplaceDomainAddreses(ref userEmail, 0, configuration);

                if (!cachedUsersEmailAndId.TryGetValue(userEmail, out var googleUserId))
                {
                    _logger.Warn($"Could not find Google user ID for email: {userEmail}. Entering fallback logic.");
                    
                    // The fallback takes the first word of the display name and accepts the first
                    // key that starts with it or contains it followed by "@", ignoring case. For
                    // example, "Ann Lee" accepts a key beginning "ann" or one containing "ann@".
                    // With several candidates, the dictionary's enumeration order decides.
                    var userMatch = cachedUsersEmailAndId
                        .FirstOrDefault(kv => kv.Key.StartsWith(mentionText.Split(' ')[0], StringComparison.OrdinalIgnoreCase) ||
                                              kv.Key.IndexOf(mentionText.Split(' ')[0] + "@", StringComparison.OrdinalIgnoreCase) >= 0);

                    // A dictionary entry never has a null key, so equality with the default pair
                    // means nothing matched.
                    if (!userMatch.Equals(default(KeyValuePair<string, string>)))
                    {
                        googleUserId = userMatch.Value;
                    }
                    else
                    {
                        _logger.Warn($"Fallback failed, using plain text for: {mentionText}");
                        var replacementNode = htmlDoc.CreateTextNode(mentionText);
                        // An unresolved mention keeps its joined display name as plain text. As on
                        // the resolved path, the first node is replaced and the other fragments
                        // are removed.
                        firstNode.ParentNode.ReplaceChild(replacementNode, firstNode);

                        // Remove the other fragmented nodes
                        foreach (var node in mentionData.GetNodes().Skip(1))
                        {
                            node.Remove();
                        }
                        continue;
                    }
                }
                
                try
                {
                    // Create consolidated text node with Google Chat mention format
                    var mentionNode = htmlDoc.CreateTextNode($"<users/{googleUserId}>");
                    
                    // Replace the first node with the consolidated mention node
                    firstNode.ParentNode.ReplaceChild(mentionNode, firstNode);

                    // Remove additional fragmented nodes
                    foreach (var nodeToRemove in mentionData.GetNodes().Skip(1))
                    {
                        try
                        {
                            // Also remove whitespace between fragmented mention nodes
                            if (nodeToRemove.NextSibling?.NodeType == HtmlNodeType.Text &&
                                string.IsNullOrWhiteSpace(nodeToRemove.NextSibling.InnerText))
                            {
                                nodeToRemove.NextSibling.Remove();
                            }
                            nodeToRemove.Remove();
                        }
                        catch (Exception removeEx)
                        {
                            _logger.Error($"Failed to remove additional node: {removeEx.Message}");
                        }
                    }
                    
                    _logger.Trace($"Created consolidated mention <users/{googleUserId}> for '{mentionText}'");
                }
                catch (Exception ex)
                {
                    _logger.Error($"Failed to replace mention nodes for {mentionText}: {ex.Message}");
                    
                    // Alternative: replace the first node with plain mention text
                    try
                    {
                        var replacementNode = htmlDoc.CreateTextNode(mentionText);
                        firstNode.ParentNode.ReplaceChild(replacementNode, firstNode);

                        // Remove other nodes
                        foreach (var node in mentionData.GetNodes().Skip(1))
                        {
                            node.Remove();
                        }
                        
                        _logger.Warn($"Used fallback text replacement for: {mentionText}");
                    }
                    catch (Exception fallbackEx)
                    {
                        _logger.Error($"Even fallback failed for {mentionText}: {fallbackEx.Message}");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Collects mentions in groups based on adjacency (consecutive nodes with same ID)
    /// </summary>
    private static List<MentionGroup> CollectMentionGroups(HtmlNodeCollection mentionNodes, Dictionary<int, string> mentionMap)
    {
        var mentionGroups = new List<MentionGroup>();
        var currentGroup = new List<HtmlNode>();
        string currentEmail = string.Empty;
        var currentNames = new List<string>();

        foreach (var node in mentionNodes)
        {
            // A missing, non-numeric or unmapped id gives a one-node group with an empty email.
            // The pending group is flushed first so that groups stay in document order.
            if (!int.TryParse(node.GetAttributeValue("id", null), out int atId) || !mentionMap.TryGetValue(atId, out var email))
            {
                // Unknown mention ID or unparseable ID, process as isolated mention
                if (currentGroup.Any())
                {
                    var pendingGroup = new MentionGroup();
                    pendingGroup.SetNodes(new List<HtmlNode>(currentGroup));
                    pendingGroup.SetEmail(currentEmail);
                    pendingGroup.SetDisplayName(string.Join(" ", currentNames));
                    mentionGroups.Add(pendingGroup);
                    currentGroup.Clear();
                    currentNames.Clear();
                }
                
                var isolatedGroup = new MentionGroup();
                isolatedGroup.SetNodes(new List<HtmlNode> { node });
                isolatedGroup.SetEmail(string.Empty);
                isolatedGroup.SetDisplayName(node.InnerText?.Trim() ?? "");
                mentionGroups.Add(isolatedGroup);
                continue;
            }

            var text = node.InnerText?.Trim() ?? "";

            // Consecutive <at> nodes join one group only when they map to the same value and
            // nothing but whitespace lies between them. For example, <at id="0">Ann</at>&nbsp;<at
            // id="1">Lee</at> with both ids mapped to one user gives a single group named "Ann
            // Lee".
            if (email == currentEmail && currentGroup.Any() && AreAdjacentMentionNodes(currentGroup.Last(), node))
            {
                // Same email, add to current group
                currentGroup.Add(node);
                currentNames.Add(text);
                continue;
            }

            // Email changed or first node, finalize current group and start new one
            if (currentGroup.Any())
            {
                var finishedGroup = new MentionGroup();
                finishedGroup.SetNodes(new List<HtmlNode>(currentGroup));
                finishedGroup.SetEmail(currentEmail);
                finishedGroup.SetDisplayName(string.Join(" ", currentNames));
                mentionGroups.Add(finishedGroup);
                currentGroup.Clear();
                currentNames.Clear();
            }

            currentGroup.Add(node);
            currentNames.Add(text);
            currentEmail = email;
        }

        // Finalize last group
        if (currentGroup.Any())
        {
            var lastGroup = new MentionGroup();
            lastGroup.SetNodes(new List<HtmlNode>(currentGroup));
            lastGroup.SetEmail(currentEmail);
            lastGroup.SetDisplayName(string.Join(" ", currentNames));
            mentionGroups.Add(lastGroup);
        }

        return mentionGroups;
    }

    /// <summary>
    /// Checks whether two mention nodes are separated only by whitespace
    /// </summary>
    private static bool AreAdjacentMentionNodes(HtmlNode previous, HtmlNode next)
    {
        // DeEntitize turns "&nbsp;" into U+00A0, which IsNullOrWhiteSpace counts as whitespace, so
        // fragments split by a non-breaking space still count as adjacent. Any element or
        // non-blank text between them ends the group.
        var sibling = previous.NextSibling;
        while (sibling != null && sibling.NodeType == HtmlNodeType.Text &&
               string.IsNullOrWhiteSpace(HtmlEntity.DeEntitize(sibling.InnerText)))
        {
            sibling = sibling.NextSibling;
        }
        return sibling == next;
    }

    /// <summary>
    /// Processes file attachments and maps them to document URLs using HtmlAgilityPack
    /// </summary>
    private static List<string> ProcessAttachments(HtmlDocument htmlDoc, List<InternalDocumentRecord> documentRecords)
    {
        var attachmentsList = new List<string>();

        // With no document records, attachment elements stay in the HTML and only lose their tags
        // in the final strip.
        if (documentRecords == null || documentRecords.Count == 0)
            return attachmentsList;

        var attachmentNodes = htmlDoc.DocumentNode.Descendants("attachment").ToList();
        
        foreach (var attachmentNode in attachmentNodes)
        {
            // The element is removed below whether or not a record matches, so an unmatched
            // attachment leaves only the log warning.
            var attachmentId = attachmentNode.GetAttributeValue("id", attachmentNode.Id);

            if (!string.IsNullOrEmpty(attachmentId))
            {
                // With duplicate SourceIds the first record wins. The comparison is ordinal and
                // case-sensitive.
                var documentRecord = documentRecords.FirstOrDefault(dr => dr.SourceId == attachmentId);
                if (documentRecord != null && !string.IsNullOrWhiteSpace(documentRecord.DestinationLocation))
                {
                    attachmentsList.Add(documentRecord.DestinationLocation);
                }
                else
                {
                    _logger.Warn($"Unable to locate document record with SourceId {attachmentId}");
                }
            }

            // Remove attachment node from content (will be in separate list)
            attachmentNode.Remove();
        }

        return attachmentsList;
    }

    /// <summary>
    /// Builds the complete message combining subject and body with attachments
    /// </summary>
    private static string BuildCompleteMessage(string subject, string body, List<string> attachments)
    {
        var messageBuilder = new StringBuilder();

        // Add subject if present and not empty
        if (!string.IsNullOrWhiteSpace(subject))
        {
            var cleanSubject = CleanTextContent(subject).Trim();
            if (cleanSubject.Length > 0)
            {
                // The subject becomes a bold line prefixed with "📝", followed by a blank line. Any
                // tags in it were already stripped by CleanTextContent.
                messageBuilder.AppendLine($"📝 *{cleanSubject}*");
                messageBuilder.AppendLine(); // Empty line for spacing
            }
        }

        // Add body content
        messageBuilder.Append(body);

        // Add attachments if present
        if (attachments.Count > 0)
        {
            messageBuilder.AppendLine(); // Empty line for spacing
            messageBuilder.AppendLine();
            messageBuilder.AppendLine("📎 *Attachments:*");

            foreach (var attachment in attachments)
            {
                messageBuilder.AppendLine($"{attachment}");
            }
        }

        // Trimming drops the blank lines before the attachment header when the body is empty.
        return messageBuilder.ToString().Trim();
    }

    /// <summary>
    /// Add proper spacing around Google Chat formatting elements for better readability
    /// </summary>
    /// <param name="text">Input text with formatting elements</param>
    /// <returns>Text with proper spacing around formatting elements</returns>
    /// <remarks>Ensures Google Chat formatting elements have proper visual separation</remarks>
    private static string AddProperSpacingAroundElements(string text)
    {
        // Ensure headers have proper spacing - but don't over-apply
        text = Regex.Replace(text, @"(?<!\n\n)(\n)(\*(?:Simple Table|Larger Table|Bullet point list)[^*]*\*)", "\n\n$2", RegexOptions.Multiline);
        
        // Ensure field names after bullet points have spacing
        text = Regex.Replace(text, @"(\*• [^:]+:[^\n]*)\n([A-Z][a-z][^\n]*)", "$1\n\n$2", RegexOptions.Multiline);
        
        // Ensure bullet points after header lines have spacing
        text = Regex.Replace(text, @"(\n• [^\n]*)\n(\*[^*\n]*\*\n)", "$1\n\n$2", RegexOptions.Multiline);
        
        // Ensure spacing around code blocks
        text = Regex.Replace(text, @"(?<!\n\n)(\n)(```)", "\n\n$2", RegexOptions.Multiline);
        text = Regex.Replace(text, @"(```)\n(?!\n)(\S)", "$1\n\n$2", RegexOptions.Multiline);

        return text;
    }

    /// <summary>
    /// Restores protected text blocks after HTML processing
    /// </summary>
    /// <param name="text">Text with protected block placeholders</param>
    /// <param name="protectedBlocks">Dictionary of placeholder -> original text</param>
    /// <returns>Text with protected blocks restored</returns>
    private static string RestoreProtectedBlocks(string text, Dictionary<string, string> protectedBlocks)
    {
        foreach (var kvp in protectedBlocks)
        {
            // Every key ends in a closing brace, so replacing "..._1}" can't hit inside "..._10}".
            text = text.Replace(kvp.Key, kvp.Value);
        }
        return text;
    }

    /// <summary>
    /// Process HTML content including text formatting and cleaning
    /// </summary>
    private static string ProcessHtmlContent(string html)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(html))
                return string.Empty;

            // Process code blocks first
            var codeBlocks = new Dictionary<string, string>();
            // Code elements become "{{CODE_BLOCK_n_END}}" first, so the table, list, header and
            // formatting passes never see their contents. A code element inside a table cell
            // therefore travels into the formatted table as placeholder text.
            string text = ProcessCodeBlocksWithFormatting(html, codeBlocks);

            // Process tables, then the remaining content, then restore tables and code blocks
            var tables = new Dictionary<string, string>();
            text = ProcessTablesWithFormatting(text, tables);
            // Inside ProcessContentElements, mentions are wrapped first and the blanket tag strip
            // runs last. Links and emojis must be converted before that strip, because their URL
            // and alt text live in attributes the strip would discard.
            text = ProcessContentElements(text);
            text = RestoreProtectedSections(text, tables);
            // Code blocks are restored after tables, so a code placeholder carried into a
            // formatted table is replaced too.
            text = RestoreCodeBlocks(text, codeBlocks);

            // Protect formatted tables from the final cleanup
            var tableSections = new Dictionary<string, string>();
            // Formatted tables and fenced blocks are hidden here because CleanupRemainingHtml
            // collapses whitespace runs and strips whitespace after newlines. That would flatten
            // monospace padding and the two-space continuation lines of list tables.
            text = ProtectTableSections(text, tableSections);
            text = CleanupRemainingHtml(text);

            return RestoreProtectedBlocks(text, tableSections);
        }
        catch (Exception ex)
        {
            _logger.Error($"Error converting Teams message: {ex.Message}");
            return CleanTextContent(html);
        }
    }

    /// <summary>
    /// Converts mentions, lists, headers, text formatting, links and emojis, then strips remaining HTML
    /// </summary>
    private static string ProcessContentElements(string html)
    {
        // Process mentions
        html = ProcessMentions(html);

        // Process lists
        html = ProcessListsWithFormatting(html);

        // Process headers
        html = ProcessHeadersWithFormatting(html);

        // Process text formatting
        html = ProcessTextFormattingWithStyles(html);

        // Process links
        html = ProcessLinksComprehensive(html);

        // Process emojis
        html = ProcessEmojisComprehensive(html);

        // Remove remaining HTML
        html = PreprocessInlineElements(html);

        return html;
    }

    /// <summary>
    /// Replaces table elements with placeholders and stores their Google Chat formatted content
    /// </summary>
    /// <param name="text">Input text with table elements</param>
    /// <param name="tables">Dictionary receiving placeholder -> formatted table</param>
    /// <returns>Text with tables replaced by placeholders</returns>
    private static string ProcessTablesWithFormatting(string text, IDictionary<string, string> tables)
    {
        var tableIndex = 0;

        // Process table structure 
        text = Regex.Replace(text,
            @"(?:\s*<p[^>]*>\s*(?:&nbsp;)?\s*</p>\s*)?<table[^>]*>(.*?)</table>(?:\s*<p[^>]*>\s*(?:&nbsp;)?\s*</p>\s*)?",
            match =>
            {
                // Generate unique placeholder for table
                var tablePlaceholder = $"{"{{TABLE_"}{tableIndex}{"_END}}"}";
                
                // Extract and format table content
                tables[tablePlaceholder] = ExtractAndFormatTable(match.Value);
                tableIndex++;
                return tablePlaceholder;
            },
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        // Remove paragraph tags immediately around table placeholders
        text = Regex.Replace(text, @"<p[^>]*>\s*(?:&nbsp;)?\s*</p>\s*(" + Regex.Escape("{{TABLE_") + @"\d+" + Regex.Escape("_END}}") + @")\s*<p[^>]*>\s*(?:&nbsp;)?\s*</p>", "$1", RegexOptions.IgnoreCase);
        // A paragraph holding only a placeholder is unwrapped to the bare placeholder.
        text = Regex.Replace(text, @"<p[^>]*>\s*(" + Regex.Escape("{{TABLE_") + @"\d+" + Regex.Escape("_END}}") + @")\s*</p>", "$1", RegexOptions.IgnoreCase);

        return text;
    }

    /// <summary>
    /// Restores protected sections after table processing
    /// </summary>
    /// <param name="text">Text with table placeholders</param>
    /// <param name="protectedBlocks">Dictionary of placeholder -> original table content</param>
    /// <returns>Text with table placeholders restored to original content</returns>
    private static string RestoreProtectedSections(string text, Dictionary<string, string> protectedBlocks)
    {
        foreach (var kvp in protectedBlocks)
        {
            text = text.Replace(kvp.Key, kvp.Value);
        }
        return text;
    }

    /// <summary>
    /// Replaces already formatted tables with placeholders so the final cleanup leaves them intact
    /// </summary>
    /// <param name="text">Text containing formatted tables</param>
    /// <param name="tableSections">Dictionary receiving placeholder -> table text</param>
    /// <returns>Text with formatted tables replaced by placeholders</returns>
    private static string ProtectTableSections(string text, Dictionary<string, string> tableSections)
    {
        var sectionIndex = 0;

        // Protect list-formatted tables
        text = Regex.Replace(text, @"(\*Row \d+:\*(?:\n(?:\*•[^\n]*|  [^\n]*))*(?:\n|$))",
            match =>
            {
                var placeholder = $"{{PROTECTED_TABLE_SECTION_{sectionIndex}}}";
                tableSections[placeholder] = match.Groups[1].Value;
                sectionIndex++;
                return placeholder;
            },
            RegexOptions.Multiline);

        // Protect monospace tables in code blocks
        text = Regex.Replace(text, @"(```\n(?:[^`]|`[^`]|``[^`])*?\n```\n?)",
            match =>
            {
                var placeholder = $"{{PROTECTED_MONO_TABLE_{sectionIndex}}}";
                tableSections[placeholder] = match.Groups[1].Value;
                sectionIndex++;
                return placeholder;
            },
            RegexOptions.Singleline);

        // Protect bullet-separated text tables
        text = Regex.Replace(text, @"((?:\*[^*\n]*\*\n)?(?:(?![ \t]*• )[^*\n]*•[^\n]*\n){2,})",
            match =>
            {
                var placeholder = $"{{PROTECTED_TEXT_TABLE_{sectionIndex}}}";
                tableSections[placeholder] = match.Groups[1].Value;
                sectionIndex++;
                return placeholder;
            },
            RegexOptions.Multiline);

        return text;
    }

    /// <summary>
    /// Extracts and formats table content for Google Chat display
    /// </summary>
    /// <param name="tableHtml">Raw HTML table content from Teams</param>
    /// <returns>Formatted table string optimized for Google Chat</returns>
    /// <remarks>
    /// Selects appropriate formatting strategy based on table size and content complexity.
    /// Large tables or long content use list format, small tables with URLs use monospace formatting.
    /// </remarks>
    private static string ExtractAndFormatTable(string tableHtml)
    {
        // Extract just the table content if there's extra text around it
        var cleanTableMatch = Regex.Match(tableHtml, @"<table[^>]*>.*?</table>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        // The match passed in may include the empty paragraphs captured around the table.
        if (cleanTableMatch.Success)
        {
            tableHtml = cleanTableMatch.Value;
        }

        var tableData = new List<List<string>>();

        // Extract rows with proper content trimming
        var rowMatches = Regex.Matches(tableHtml, @"<tr[^>]*>(.*?)</tr>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        foreach (Match rowMatch in rowMatches)
        {
            var rowData = new List<string>();
            var rowContent = rowMatch.Groups[1].Value;

            // Extract cells and clean their content
            var cellMatches = Regex.Matches(rowContent, @"<t[hd][^>]*>(.*?)</t[hd]>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            foreach (Match cellMatch in cellMatches)
            {
                // First clean any nested HTML in the cell
                var cellContent = CleanNestedHtmlInTable(cellMatch.Groups[1].Value);
                rowData.Add(cellContent);
            }

            if (rowData.Count > 0)
            {
                tableData.Add(rowData);
            }
        }

        // Process different table formats based on content
        if (tableData.Count == 0)
        {
            // Reached when no <tr> contains a <td> or <th>.
            return "\n\n[Empty Table]\n\n";
        }

        // Log table characteristics for debugging
        _logger.Info($"Table analysis: {tableData.Count} rows, {(tableData.Count > 0 ? tableData[0].Count : 0)} columns");

        // Check if table contains URLs or long content that needs special handling
        var hasUrls = tableData.Any(row => row.Any(cell => cell.Contains("http://") || cell.Contains("https://")));
        // Complex means more than 3 rows or more than 4 cells in the first row. For example, 5×2
        // gives list format, 2×3 with a URL gives monospace, and 2×3 short plain cells gives the
        // text format.
        var isComplexTable = tableData.Count > 3 || (tableData.Count > 0 && tableData[0].Count > 4);
        var hasLongContent = tableData.Any(row => row.Any(cell => cell.Length > 100));

        _logger.Info($"Table format decision: hasUrls={hasUrls}, isComplexTable={isComplexTable}, hasLongContent={hasLongContent}");

        string formattedTable;

        // Use list format for complex tables or long content
        if ((isComplexTable || hasLongContent) && tableData.Count > 1)
        {
            _logger.Info("Using FormatAsListTable");
            formattedTable = FormatAsListTable(tableData);
        }
        else if (hasUrls)
        {
            _logger.Info("Using FormatAsMonospaceTable");
            // For simple small tables with URLs, use an aligned monospace table
            formattedTable = FormatAsMonospaceTable(tableData);
        }
        else
        {
            _logger.Info("Using FormatAsTextTable");
            // Simple text-based table format for short cell content
            formattedTable = FormatAsTextTable(tableData);
        }

        // Ensure proper spacing around tables
        return $"\n\n{formattedTable.Trim()}\n\n";
    }

    /// <summary>
    /// Cleans nested HTML within table cells to prevent formatting issues
    /// </summary>
    /// <param name="cellContent">Raw HTML content from table cell</param>
    /// <returns>Cleaned text content suitable for table display</returns>
    /// <remarks>Converts nested tables, lists, headers and paragraphs to text while preserving content</remarks>
    private static string CleanNestedHtmlInTable(string cellContent)
    {
        if (string.IsNullOrWhiteSpace(cellContent))
            return string.Empty;

        var cleanedContent = cellContent;

        // Create HtmlDocument for this cell content
        var cellHtmlDoc = new HtmlDocument();
        cellHtmlDoc.LoadHtml(cleanedContent);

        // Replace nested tables with indented text using HtmlAgilityPack
        var nestedTables = cellHtmlDoc.DocumentNode.SelectNodes(".//table");
        if (nestedTables != null)
        {
            // Deepest tables go first, so an inner table is already text when the outer one's
            // OuterHtml is read. ToList snapshots the nodes before the tree changes.
            foreach (var table in nestedTables.OrderByDescending(n => n.Ancestors().Count()).ToList())
            {
                if (table.ParentNode != null)
                {
                    var tableText = ExtractTableTextContent(table.OuterHtml);
                    var formattedText = IndentText(tableText, "  ");
                    var textNode = cellHtmlDoc.CreateTextNode("\n\n" + formattedText + "\n\n");
                    table.ParentNode.ReplaceChild(textNode, table);
                }
            }
        }

        // Handle nested lists using HtmlAgilityPack
        var nestedLists = cellHtmlDoc.DocumentNode.SelectNodes(".//ul|.//ol");
        if (nestedLists != null)
        {
            foreach (var list in nestedLists.ToList().OrderByDescending(n => n.Ancestors().Count()))
            {
                // Skip if already processed
                if (list.ParentNode == null) continue;

                // Only the outermost list in the cell is converted. Nested lists come out through
                // FormatHtmlListRecursive.
                var hasUnprocessedAncestors = list.Ancestors().Any(a => a.Name == "ul" || a.Name == "ol");
                if (!hasUnprocessedAncestors)
                {
                    var listContent = "\n\n" + FormatHtmlListRecursive(list, 0, list.Name == "ol" ? 1 : null) + "\n";
                    var textNode = cellHtmlDoc.CreateTextNode(listContent);
                    list.ParentNode.ReplaceChild(textNode, list);
                }
            }
        }

        // Convert headers to bold text with proper spacing using HtmlAgilityPack
        var headers = cellHtmlDoc.DocumentNode.SelectNodes(".//h1|.//h2|.//h3|.//h4|.//h5|.//h6");
        if (headers != null)
        {
            foreach (var header in headers.ToList())
            {
                var headerText = CleanTextContent(header.InnerHtml).Trim();
                if (!string.IsNullOrEmpty(headerText))
                {
                    var textNode = cellHtmlDoc.CreateTextNode("\n\n*" + headerText + "*\n\n");
                    header.ParentNode.ReplaceChild(textNode, header);
                }
                else
                {
                    header.Remove();
                }
            }
        }

        // Convert paragraphs to text with proper spacing using HtmlAgilityPack
        var paragraphs = cellHtmlDoc.DocumentNode.SelectNodes(".//p");
        if (paragraphs != null)
        {
            foreach (var p in paragraphs.ToList())
            {
                var pText = CleanTextContent(p.InnerHtml).Trim();
                if (string.IsNullOrEmpty(pText) || pText == "\u00A0")
                {
                    var textNode = cellHtmlDoc.CreateTextNode("\n\n");
                    p.ParentNode.ReplaceChild(textNode, p);
                }
                else
                {
                    var textNode = cellHtmlDoc.CreateTextNode("\n\n" + pText + "\n\n");
                    p.ParentNode.ReplaceChild(textNode, p);
                }
            }
        }

        // Replace <br> tags with newlines
        cleanedContent = cellHtmlDoc.DocumentNode.InnerHtml;
        // <br> is converted only after headers and paragraphs have become text nodes.
        cleanedContent = Regex.Replace(cleanedContent, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);

        // Strip remaining tags and unescape HTML entities
        cleanedContent = CleanTextContent(cleanedContent);

        // Final pass: normalize whitespace within cell
        cleanedContent = Regex.Replace(cleanedContent, @"[ \t]+", " "); // Multiple spaces to single
        cleanedContent = Regex.Replace(cleanedContent, @" *\n *", "\n"); // Trim spaces around newlines

        return cleanedContent.Trim();
    }

    /// <summary>
    /// Normalizes line endings to handle CRLF vs LF differences
    /// </summary>
    /// <param name="text">Input text</param>
    /// <returns>Text with normalized line endings</returns>
    private static string NormalizeLineEndings(string text)
    {
        // Null or empty input is returned unchanged.
        if (string.IsNullOrEmpty(text))
            return text;

        // Replace CRLF with LF, then normalize any remaining CR to LF
        text = text.Replace("\r\n", "\n").Replace('\r', '\n');

        return text;
    }

    /// <summary>
    /// Extracts text content from table HTML for nested tables
    /// </summary>
    private static string ExtractTableTextContent(string tableHtml)
    {
        var rows = new List<List<string>>();

        var rowMatches = Regex.Matches(tableHtml, @"<tr[^>]*>(.*?)</tr>",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        foreach (Match rowMatch in rowMatches)
        {
            var cellData = new List<string>();
            var rowContent = rowMatch.Groups[1].Value;

            var cellMatches = Regex.Matches(rowContent, @"<t[hd][^>]*>(.*?)</t[hd]>",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);

            foreach (Match cellMatch in cellMatches)
            {
                var cleanedContent = CleanTextContent(cellMatch.Groups[1].Value).Trim();
                cellData.Add(cleanedContent);
            }

            if (cellData.Count > 0)
            {
                rows.Add(cellData);
            }
        }

        return FormatNestedTableAsText(rows);
    }

    /// <summary>
    /// Formats nested table as readable text
    /// </summary>
    private static string FormatNestedTableAsText(List<List<string>> rows)
    {
        if (rows.Count == 0)
            return "[Empty Nested Table]";

        var result = new StringBuilder("📋 *Nested Table:*");
        result.AppendLine();

        var headers = rows.Count > 0 ? rows[0] : new List<string>();
        var startIndex = headers.Any() ? 1 : 0;

        for (int i = startIndex; i < rows.Count; i++)
        {
            var row = rows[i];
            // A row with the same cell count as the header row gives one "header: cell" bullet per
            // column. Any other row becomes one bullet joined with " | ". A single-row table
            // prints only the title line.
            if (headers.Any() && headers.Count == row.Count)
            {
                for (int j = 0; j < row.Count && j < headers.Count; j++)
                {
                    var header = headers[j];
                    var cell = row[j];
                    result.AppendLine($"  • {header}: {cell}");
                }
            }
            else
            {
                result.AppendLine($"  • {string.Join(" | ", row)}");
            }

            if (i < rows.Count - 1)
                result.AppendLine();
        }

        return result.ToString();
    }

    /// <summary>
    /// Indents each line of the provided text with the specified indentation string
    /// </summary>
    /// <param name="text">Input text to indent</param>
    /// <param name="indentation">Indentation string to prepend to each line</param>
    /// <returns>Indented text with modified lines</returns>
    /// <remarks>Preserves empty lines and applies indentation only to non-empty lines</remarks>
    private static string IndentText(string text, string indentation)
    {
        if (string.IsNullOrEmpty(text))
            return text;

        var lines = text.Split('\n');
        // Whitespace-only lines are kept without indentation.
        var indentedLines = lines.Select(line =>
            string.IsNullOrWhiteSpace(line) ? line : indentation + line);

        return string.Join("\n", indentedLines);
    }

    /// <summary>
    /// Formats tables as structured lists for content with long text or complex structure
    /// </summary>
    /// <param name="tableData">Two-dimensional table data</param>
    /// <returns>List-formatted table for readability</returns>
    /// <remarks>Converts tables to numbered row lists when content is too long for tabular display</remarks>
    private static string FormatAsListTable(List<List<string>> tableData)
    {
        if (tableData.Count == 0)
            return "[Empty Table]";

        var formattedTable = new StringBuilder();

        // Format each REMAINING row as a structured list (skip first row since it becomes headers)
        for (int rowIndex = 1; rowIndex < tableData.Count; rowIndex++)
        {
            if (rowIndex > 1) formattedTable.AppendLine(); // Spacing between rows

            // Format each data cell with its header
            formattedTable.AppendLine($"*Row {rowIndex}:*");

            // Row 0 supplies the headers. Cells beyond the header count are dropped, and short
            // rows just print fewer lines. For example, [Name, Role] then [Ann, Dev] gives "*Row
            // 1:*", "*• Name:* Ann", "*• Role:* Dev".
            for (int colIndex = 0; colIndex < tableData[rowIndex].Count && colIndex < tableData[0].Count; colIndex++)
            {
                var header = tableData[0][colIndex];
                var cell = tableData[rowIndex][colIndex];

                // A multi-line cell puts the header on its own line and indents each non-blank
                // line two spaces, the shape ProtectTableSections recognizes.
                if (cell.Contains('\n'))
                {
                    // Handle cells with line breaks by properly indenting each line
                    formattedTable.AppendLine($"*• {header}:*");
                    foreach (var line in cell.Split('\n'))
                    {
                        if (!string.IsNullOrWhiteSpace(line))
                        {
                            formattedTable.AppendLine($"  {line}");

                        }
                    }
                }
                else
                {
                    formattedTable.AppendLine($"*• {header}:* {cell}");
                }
            }
        }

        return formattedTable.ToString().TrimEnd();
    }

    /// <summary>
    /// Formats simple tables as bullet-separated rows with a bold header row
    /// </summary>
    /// <param name="tableData">Processed table data as 2D list</param>
    /// <returns>Text table string with cells separated by bullets</returns>
    private static string FormatAsTextTable(List<List<string>> tableData)
    {
        if (tableData.Count == 0)
            return "\n[Empty Table]\n";

        var formattedTable = new StringBuilder("\n"); // Start with spacing

        // Format each row with bullet-point list style
        for (int rowIndex = 0; rowIndex < tableData.Count; rowIndex++)
        {
            var row = tableData[rowIndex];

            if (rowIndex == 0)
            {
                // Format header row with bullet separators inside a single bold span
                formattedTable.Append('*');
                for (int col = 0; col < row.Count; col++)
                {
                    var headerText = col < row.Count ? row[col] ?? "" : "";
                    formattedTable.Append(headerText);
                    if (col < row.Count - 1)
                        formattedTable.Append(" • ");
                }
                formattedTable.AppendLine("*");
            }
            else
            {
                // Format data rows with bullet separators
                for (int col = 0; col < row.Count; col++)
                {
                    var cellText = col < row.Count ? row[col] ?? "" : "";
                    formattedTable.Append(cellText);
                    if (col < row.Count - 1)
                        formattedTable.Append(" • ");
                }
                formattedTable.AppendLine(); // End data rows
            }
        }
        formattedTable.AppendLine(); // Ending space

        return formattedTable.ToString();
    }

    /// <summary>
    /// Formats tables with monospace character alignment inside a code block
    /// </summary>
    /// <param name="tableData">Processed table data as 2D list</param>
    /// <returns>Character-aligned table string with proper column spacing</returns>
    /// <remarks>
    /// Handles multi-line content by calculating optimal column widths
    /// and properly padding content for alignment across rows
    /// </remarks>
    private static string FormatAsMonospaceTable(List<List<string>> tableData)
    {
        if (tableData.Count == 0)
            return "\n[Empty Table]\n";

        // The table is fenced, so ProtectTableSections and IsMarkdownBalanced treat it as a code
        // block.
        var formattedTable = new StringBuilder("\n```\n"); // Add code block for monospace

        // Find the maximum column count and calculate optimal widths
        var maxCols = tableData.Max(row => row.Count);
        var optimalWidths = new int[maxCols];

        // Calculate optimal width for each column
        for (int col = 0; col < maxCols; col++)
        {
            optimalWidths[col] = tableData.Where(row => col < row.Count && row[col] != null)
                                        .Select(row => row[col].Split('\n').Max(line => line.Length))
                                        .DefaultIfEmpty(3)
                                        .Max();
            optimalWidths[col] = Math.Max(optimalWidths[col], 3); // Minimum width
        }

        // Format each row
        for (int rowIndex = 0; rowIndex < tableData.Count; rowIndex++)
        {
            var row = tableData[rowIndex];

            // Split each cell by newlines and process
            var cellLines = new List<string[]>();
            var maxLines = 0;

            for (int col = 0; col < row.Count; col++)
            {
                var cellLayoutLines = (row[col] ?? "").Split('\n');
                cellLines.Add(cellLayoutLines);
                // A row spans as many output lines as its tallest cell, and shorter cells are
                // padded with blank lines.
                maxLines = Math.Max(maxLines, cellLayoutLines.Length);
            }

            // Process each "line" of the table row
            for (int lineIndex = 0; lineIndex < maxLines; lineIndex++)
            {
                for (int col = 0; col < row.Count; col++)
                {
                    var cellLines_forCell = cellLines[col];
                    var currentLine = lineIndex < cellLines_forCell.Length ? cellLines_forCell[lineIndex] : "";

                    // Pad the current line to the optimal width for this column
                    var paddedLine = currentLine.PadRight(optimalWidths[col]);
                    formattedTable.Append(paddedLine);

                    if (col < row.Count - 1)
                        formattedTable.Append(" | ");
                }
                formattedTable.AppendLine(); // New line after each row line
            }

            // Add separator line after header
            if (rowIndex == 0)
            {
                // "-+-" is as wide as the " | " cell separator, so the columns line up. For
                // example, widths [4,3] give "-----+----". The separator always spans maxCols
                // columns, even when the header row is shorter.
                for (int col = 0; col < maxCols; col++)
                {
                    formattedTable.Append(new string('-', optimalWidths[col]));
                    if (col < maxCols - 1)
                        formattedTable.Append("-+-");
                }
                formattedTable.AppendLine();
            }
        }

        formattedTable.AppendLine("```\n"); // End code block with spacing

        return formattedTable.ToString();
    }

    /// <summary>
    /// Process code blocks with proper formatting
    /// </summary>
    /// <param name="text">Input text containing code elements</param>
    /// <param name="codeBlocks">Dictionary receiving placeholder -> formatted code block</param>
    /// <returns>Text with code elements converted to Google Chat format</returns>
    private static string ProcessCodeBlocksWithFormatting(string text, Dictionary<string, string> codeBlocks)
    {
        var codeBlockIndex = 0;

        // Process <pre><code> blocks first
        var preCodeRegex = new Regex(@"<pre[^>]*>\s*<code[^>]*>(.*?)</code>\s*</pre>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        // <pre><code> is handled first so the standalone <code> rule below doesn't turn its
        // contents into inline backticks.
        text = preCodeRegex.Replace(text,
            match =>
            {
                var placeholder = $"{"{{CODE_BLOCK_"}{codeBlockIndex}{"_END}}"}";
                var codeContent = CleanInlineCodeContent(match.Groups[1].Value);
                codeBlocks[placeholder] = $"\n```\n{codeContent}\n```\n";
                codeBlockIndex++;
                return placeholder;
            });

        // Process standalone code blocks
        var codeRegex = new Regex(@"<code[^>]*>(.*?)</code>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        text = codeRegex.Replace(text, match =>
        {
            var codeContent = CleanInlineCodeContent(match.Groups[1].Value);
            // Line count decides the form. "x = 1" becomes `x = 1`, while two lines become a
            // fenced block.
            if (codeContent.Contains('\n'))
            {
                // Multi-line code gets its own protected block
                var placeholder = $"{"{{CODE_BLOCK_"}{codeBlockIndex}{"_END}}"}";
                codeBlocks[placeholder] = $"\n```\n{codeContent}\n```\n";
                codeBlockIndex++;
                return placeholder;
            }
            else
            {
                // Single-line code gets inline formatting
                return $"`{codeContent}`";
            }
        });

        return text;
    }

    /// <summary>
    /// Removes highlighting markup and other HTML from code content
    /// </summary>
    /// <param name="code">Raw HTML code content</param>
    /// <returns>Plain code text</returns>
    private static string CleanInlineCodeContent(string code)
    {
        if (string.IsNullOrWhiteSpace(code))
            return string.Empty;

        // Remove syntax highlighting spans, other spans and any remaining tags
        code = Regex.Replace(code, @"<span[^>]*class=[""']hljs-[^""']*[""'][^>]*>(.*?)</span>", "$1", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        code = Regex.Replace(code, @"<span[^>]*>(.*?)</span>", "$1", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        // A <br> inside code is removed without a newline, so only literal newlines make a block
        // multi-line.
        code = Regex.Replace(code, @"<[^>]+>", "");

        // Decode entities and normalize non-breaking spaces
        code = HttpUtility.HtmlDecode(code).Replace('\u00A0', ' ');
        // Runs of spaces and tabs collapse to one space, so code indentation shrinks to a single
        // space.
        code = Regex.Replace(code, @"[ \t]+", " ");

        return code.Trim();
    }

    /// <summary>
    /// Restores code block placeholders with the formatted code blocks
    /// </summary>
    /// <param name="text">Text with code block placeholders</param>
    /// <param name="codeBlocks">Dictionary of placeholder -> formatted code block</param>
    /// <returns>Text with code blocks restored and separated by blank lines</returns>
    private static string RestoreCodeBlocks(string text, Dictionary<string, string> codeBlocks)
    {
        foreach (var kvp in codeBlocks)
        {
            // Each block is trimmed and surrounded by blank lines, whatever spacing its
            // placeholder had.
            var codeBlock = "\n\n" + kvp.Value.Trim() + "\n\n";
            text = text.Replace(kvp.Key, codeBlock);
        }
        return text;
    }

    /// <summary>
    /// Process lists with proper Google Chat formatting and nesting
    /// </summary>
    /// <param name="html">Input HTML containing list elements</param>
    /// <returns>HTML with lists converted to Google Chat bullet point format</returns>
    private static string ProcessListsWithFormatting(string html)
    {
        if (string.IsNullOrWhiteSpace(html))
            return string.Empty;

        // Protect placeholders from list processing
        var protectedBlocks = new Dictionary<string, string>();
        // The "<users/ID>" held in a mention placeholder would otherwise be read as markup by
        // LoadHtml. Each placeholder is therefore swapped for a plain token before parsing and put
        // back after serialization.
        html = PreprocessForTablesAndEmojis(html, protectedBlocks);

        var htmlDoc = new HtmlDocument();
        htmlDoc.LoadHtml(html);

        // Process lists using HtmlAgilityPack
        var lists = htmlDoc.DocumentNode.SelectNodes("//ul|//ol");
        if (lists == null)
            return RestoreProtections(htmlDoc.DocumentNode.OuterHtml, protectedBlocks);

        // Lists nested in another list are skipped below, so only top-level lists are replaced,
        // each rendering its nested lists through recursion.
        foreach (var list in lists.OrderByDescending(n => n.Ancestors().Count()).ToList())
        {
            // Skip if already processed (parent might be gone)
            if (list.ParentNode == null) continue;

            // Skip if this list is inside another list (will be handled by recursion)
            var hasUnprocessedAncestors = list.Ancestors().Any(a => a.Name == "ul" || a.Name == "ol");
            if (hasUnprocessedAncestors) continue;

            var formattedList = FormatHtmlListRecursive(list, 0, list.Name == "ol" ? 1 : null);
            var listContent = "\n\n" + formattedList.Trim() + "\n\n";

            var textNode = htmlDoc.CreateTextNode(listContent);
            list.ParentNode.ReplaceChild(textNode, list);
        }

        return RestoreProtections(htmlDoc.DocumentNode.OuterHtml, protectedBlocks);
    }

    /// <summary>
    /// Recursively process HTML lists using HtmlAgilityPack
    /// </summary>
    /// <param name="listNode">The list node to process</param>
    /// <param name="indentLevel">Current nesting level</param>
    /// <param name="listType">Type of list (null for bullet, 1 for numbered)</param>
    /// <returns>Formatted list string</returns>
    private static string FormatHtmlListRecursive(HtmlNode listNode, int indentLevel, int? listType)
    {
        var result = new StringBuilder();
        // Numbering restarts at 1 for every list, nested ones included.
        var itemNumber = listType ?? 1;

        // Process each list item
        foreach (var item in listNode.ChildNodes)
        {
            if (item.Name == "li")
            {
                // Get nested lists within this item
                var nestedLists = item.ChildNodes.Where(n => n.Name == "ul" || n.Name == "ol").ToList();
                
                // Extract text content from list item EXCLUDING nested lists
                var itemContent = item.InnerHtml;

                // Remove nested list HTML from content before text processing
                foreach (var nestedList in nestedLists)
                {
                    itemContent = itemContent.Replace(nestedList.OuterHtml, "");
                }

                // Strip remaining HTML from the item text
                itemContent = CleanInnerHtml(itemContent);
                
                // Indentation for nested items
                var indent = GetListIndent(indentLevel);
                
                // An item whose text is empty after stripping prints no line but still advances
                // the number. For example, items A, (nested list only), C give "1. A", the nested
                // lines, then "3. C".
                if (!string.IsNullOrWhiteSpace(itemContent))
                {
                    var bullet = listType.HasValue ? $"{itemNumber}." : "•";
                    result.AppendLine($"{indent}{bullet} {itemContent}");
                }

                // Process nested lists with increased indentation
                foreach (var nestedList in nestedLists)
                {
                    var nestedType = nestedList.Name == "ol" ? 1 : (int?)null;
                    var nestedContent = FormatHtmlListRecursive(nestedList, indentLevel + 1, nestedType);
                    if (!string.IsNullOrWhiteSpace(nestedContent))
                    {
                        result.Append(nestedContent); // Don't add extra newline, it's handled in recursive call
                    }
                }

                if (listType.HasValue)
                    itemNumber++;
            }
        }

        return result.ToString();
    }

    /// <summary>
    /// Get appropriate indentation for list items
    /// </summary>
    /// <param name="level">Nesting level</param>
    /// <returns>Appropriate indentation string for the level</returns>
    private static string GetListIndent(int level)
    {
        // Every level adds two spaces, e.g. level 4 gives 8.
        return level switch
        {
            0 => "", // Top level - no indent
            1 => "  ", // First nested level - 2 spaces
            2 => "    ", // Second nested level - 4 spaces  
            3 => "      ", // Third nested level - 6 spaces
            _ => new string(' ', level * 2) // Deeper levels - 2 spaces per level
        };
    }

    /// <summary>
    /// Remove HTML tags from text content and decode HTML entities
    /// </summary>
    private static string CleanInnerHtml(string html)
    {
        if (string.IsNullOrWhiteSpace(html))
            return string.Empty;

        // Tags are removed with nothing in their place, so "a<br>b" becomes "ab", unlike in
        // CleanTextContent.
        html = Regex.Replace(html, @"<.*?>", string.Empty);
        html = HttpUtility.HtmlDecode(html);

        return html.Trim();
    }

    /// <summary>
    /// Process headers with Google Chat formatting
    /// </summary>
    /// <param name="html">Input HTML containing header elements</param>
    /// <returns>HTML with headers converted to Google Chat text with proper spacing</returns>
    private static string ProcessHeadersWithFormatting(string html)
    {
        var protectedBlocks = new Dictionary<string, string>();

        // Protect placeholders from header processing
        html = PreprocessForTablesAndEmojis(html, protectedBlocks);

        // Headers get more prominent spacing for readability
        html = Regex.Replace(html, @"<h1[^>]*>(.*?)</h1>",
            "\n\n\n*$1*\n\n", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        html = Regex.Replace(html, @"<h2[^>]*>(.*?)</h2>",
            "\n\n*$1*\n\n", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        html = Regex.Replace(html, @"<h3[^>]*>(.*?)</h3>",
            "\n\n*$1*\n\n", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        html = Regex.Replace(html, @"<h[4-6][^>]*>(.*?)</h[4-6]>",
            "\n\n$1\n\n", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        // Empty paragraphs must be handled before the general <p> rule below, which would turn
        // "<p></p>" into four newlines instead of two.
        html = Regex.Replace(html, @"<p[^>]*>\s*</p>", "\n\n", RegexOptions.IgnoreCase); //Very important: empty paragraph removal...

        // More space for empty paragraph, but in the aggregate it remains a reduction in space.
        html = Regex.Replace(html, @"<p[^>]*>&nbsp;</p>", "\n\n", RegexOptions.IgnoreCase);

        html = Regex.Replace(html, @"<p[^>]*>(.*?)</p>",
            "\n\n$1\n\n", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        html = Regex.Replace(html, @"<div[^>]*>(.*?)</div>",
            "\n$1\n", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        html = Regex.Replace(html, @"<blockquote[^>]*>(.*?)</blockquote>",
            "\n\n> $1\n\n", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        html = Regex.Replace(html, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
        html = Regex.Replace(html, @"<hr\s*/?>", "\n\n---\n\n", RegexOptions.IgnoreCase);

        // Restore protected blocks
        html = RestoreProtections(html, protectedBlocks);

        return html;
    }

    /// <summary>
    /// Process text formatting with proper nesting support using regex patterns
    /// </summary>
    /// <param name="html">Input HTML containing text formatting elements</param>
    /// <returns>HTML with text formatting converted to Google Chat markup</returns>
    private static string ProcessTextFormattingWithStyles(string html)
    {
        // Protect placeholders from text formatting
        var protectedBlocks = new Dictionary<string, string>();
        html = PreprocessForTablesAndEmojis(html, protectedBlocks);

        // This pattern would also start at "<br>" or "<blockquote>". ProcessHeadersWithFormatting
        // runs earlier and removes both.
        html = Regex.Replace(html, @"<(?:b|strong)[^>]*>(.*?)</(?:b|strong)>",
            match => $"*{match.Groups[1].Value.Trim()}*", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        // "\b" keeps tags such as <img> from matching.
        html = Regex.Replace(html, @"<(?:i|em)\b[^>]*>(.*?)</(?:i|em)>",
            match => $"_{match.Groups[1].Value.Trim()}_", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        html = Regex.Replace(html, @"<(?:s|strike|del)[^>]*>(.*?)</(?:s|strike|del)>",
            match => $"~{match.Groups[1].Value.Trim()}~", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        // Underline uses the same "_" as italics. The "<u[^>]*>" pattern would also start at
        // "<ul>", but lists are converted before this step.
        html = Regex.Replace(html, @"<u[^>]*>(.*?)</u>",
            match => $"_{match.Groups[1].Value.Trim()}_", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        // Sub- and superscript are unwrapped, keeping the text without any mark.
        html = Regex.Replace(html, @"<su[bp][^>]*>(.*?)</su[bp]>",
            match => $"{match.Groups[1].Value}", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        // Restore protected blocks
        html = RestoreProtections(html, protectedBlocks);

        return html;
    }

    /// <summary>
    /// Process links with Google Chat formatting syntax
    /// </summary>
    /// <param name="html">HTML with anchor tags to process</param>
    /// <returns>HTML with anchor tags converted to Google Chat link format</returns>
    /// <remarks>Handles both <a href="url">text</a> and <a href="url"> </a> (empty text) formats</remarks>
    private static string ProcessLinksComprehensive(string html)
    {
        // Matches links with text content as well as links with empty text
        var linkRegex = new Regex(@"<a\s+(?:[^>]*?\s+)?href=[""']([^""']+)[""'][^>]*>(.*?)</a>",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        html = linkRegex.Replace(html,
            match =>
            {
                var url = HttpUtility.HtmlDecode(match.Groups[1].Value);
                var linkText = match.Groups[2].Value.Trim();

                // Empty link text, or text identical to the decoded URL, yields the bare URL.
                if (string.IsNullOrWhiteSpace(linkText) || linkText == url)
                {
                    // For empty links or URL-only links, just return the URL
                    return url;
                }
                else
                {
                    // For links with actual text, use Google Chat format with placeholder markers
                    return $"{"{{LINK_START}}"}{url}|{linkText}{"{{LINK_END}}"}";
                }
            });

        return html;
    }

    /// <summary>
    /// Process emoji elements by replacing them with their alt text
    /// </summary>
    /// <param name="html">HTML with emoji elements to process</param>
    /// <returns>HTML with emoji elements converted to Unicode emojis</returns>
    private static string ProcessEmojisComprehensive(string html)
    {
        // Process emoji tags: <emoji ... alt="...">...</emoji>
        const string emojiPattern = @"<emoji[^>]*alt=[""']([^""']+)[""'][^>]*>.*?</emoji>";
        // Without Singleline, an emoji element whose content spans a line break doesn't match and
        // later keeps only its inner text.
        var emojiRegex = new Regex(emojiPattern, RegexOptions.IgnoreCase);

        // Replace all emoji elements with their alt text (the actual emoji)
        html = emojiRegex.Replace(html, match =>
        {
            var emojiText = match.Groups[1].Value;
            // Decode any HTML entities in the emoji text
            return HttpUtility.HtmlDecode(emojiText);
        });

        return html;
    }

    /// <summary>
    /// Process user mentions by converting them to placeholder format.
    /// Does NOT add whitespace around the placeholders.
    /// </summary>
    /// <param name="html">HTML content with user mentions</param>
    /// <returns>HTML with mentions converted to placeholders</returns>
    private static string ProcessMentions(string html)
    {
        // Wrap each user mention in a placeholder
        html = Regex.Replace(html, @"<users/[^>]+>", match =>
        {
            return "{{USER_MENTION:" + match.Value + "}}";
        }, RegexOptions.IgnoreCase);

        return html;
    }

    /// <summary>
    /// Removes comments, script/style blocks and any remaining HTML tags while keeping placeholders intact
    /// </summary>
    /// <param name="text">Input HTML text</param>
    /// <returns>Text without HTML markup</returns>
    private static string PreprocessInlineElements(string text)
    {
        var protectedBlocks = new Dictionary<string, string>();

        // Protect placeholders from tag removal
        text = PreprocessForTablesAndEmojis(text, protectedBlocks);

        // Remove comments and script/style tags
        text = Regex.Replace(text, @"<!--.*?-->", "", RegexOptions.Singleline);
        text = Regex.Replace(text, @"<(?:script|style)[^>]*>.*?</(?:script|style)>", "",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        // Finally, remove any remaining HTML tags
        text = Regex.Replace(text, @"<[^>]+>", "");

        // Restore protected blocks
        text = RestoreProtections(text, protectedBlocks);

        return text;
    }

    /// <summary>
    /// Final cleanup of remaining HTML and formatting using comprehensive regex patterns.
    /// Restores link and mention placeholders and normalizes whitespace and spacing.
    /// </summary>
    /// <param name="html">HTML content to clean</param>
    /// <returns>Clean text ready for Google Chat</returns>
    private static string CleanupRemainingHtml(string html)
    {
        html = NormalizeLineEndings(html);

        // Convert HTML entities
        html = HttpUtility.HtmlDecode(html);

        // Restore link and mention placeholders
        html = html.Replace("{{LINK_START}}", "<");
        html = html.Replace("{{LINK_END}}", ">");
        // Accepts "<users/ID>" or "<users ID>" inside the placeholder and always emits the slash
        // form. A placeholder with no ID left is dropped by the next pattern.
        var userMentionRestore = new Regex(@"\{\{USER_MENTION:<users[\s/]([^>]+)>\}\}");
        html = userMentionRestore.Replace(html, match =>
        {
            var userId = match.Groups[1].Value;
            return $"<users/{userId}>";
        });

        // Remove empty mention placeholders
        html = Regex.Replace(html, @"\{\{USER_MENTION:\}\}", "");

        html = AddAdvancedSpacingFixes(html);

        // With the next two passes, every whitespace run containing a line break becomes a single
        // "\n" and every other run of two or more becomes one space. So outside the protected
        // sections no blank line survives, and blank lines in the result come from
        // AddProperSpacingAroundElements and the sections restored after this method.
        html = TrailingWhitespaceRegex.Replace(html, "\n");
        html = LeadingWhitespaceRegex.Replace(html, "\n");
        html = WhitespaceRegex.Replace(html, " "); // Multiple spaces to single

        html = Regex.Replace(html, @"\n{8,}", "\n\n\n\n\n");

        // Final spacing improvements
        html = AddProperSpacingAroundElements(html);

        return html.Trim();
    }

    /// <summary>
    /// Advanced spacing fixes to ensure proper readability in Google Chat
    /// </summary>
    /// <param name="text">Input text with basic formatting</param>
    /// <returns>Text with advanced spacing improvements for Google Chat readability</returns>
    private static string AddAdvancedSpacingFixes(string text)
    {
        // Add spacing around headers
        text = Regex.Replace(text, @"(\n)(\*(?:Simple Table|Larger Table|Bullet point list[^*]*)\*)", "\n\n$2", RegexOptions.Multiline);
        
        // Ensure code blocks have proper spacing:
        text = Regex.Replace(text, @"(\n)(```)", "\n\n$2", RegexOptions.Multiline);
        text = Regex.Replace(text, @"(```\n)(\S)", "$1\n$2", RegexOptions.Multiline);
        
        // Add spacing between field entries and following lines that lead into bullet points
        text = Regex.Replace(text, @"(\*• [^:]+:[^\n]*\n)(\w[^\n]*\n• )", "$1\n$2", RegexOptions.Multiline);
        
        // Improve spacing between bullet points and following header-like content
        text = Regex.Replace(text, @"(\*• [^:]+:[^\n]*\n)([A-Z][a-z][^\n]*\n• )", "$1\n$2", RegexOptions.Multiline);
        
        // Improve spacing between bullet points and headers that follow  
        text = Regex.Replace(text, @"(\n• [^\n]*\n)(\*[^*\n]*list[^*]*\*)", "$1\n$2", RegexOptions.Multiline);
        
        // Ensure proper spacing between adjacent Row headers within expanded tables
        text = Regex.Replace(text, @"(\*Row \d+:\*\n(?:\*• [^:]+:[^\n]*\n)+)(\*Row \d+:\*)", "$1\n$2", RegexOptions.Multiline);
        
        return text;
    }

    #region Text Processing Utilities

    /// <summary>
    /// Clean text content by removing HTML tags and normalizing whitespace
    /// </summary>
    /// <param name="text">Input text that may contain HTML tags</param>
    /// <returns>Cleaned text with HTML tags removed and whitespace normalized</returns>
    private static string CleanTextContent(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return string.Empty;

        // Remove HTML tags
        text = Regex.Replace(text, @"<[^>]+>", " ");

        // Decode HTML entities
        text = HttpUtility.HtmlDecode(text);

        // Normalize whitespace
        text = WhitespaceRegex.Replace(text, " ");

        return text.Trim();
    }

    /// <summary>
    /// Restore protected elements (placeholders) back to their original content
    /// </summary>
    /// <param name="text">Text with protection placeholders</param>
    /// <param name="protectedBlocks">Dictionary mapping placeholders to original content</param>
    /// <returns>Text with placeholders restored to original content</returns>
    private static string RestoreProtections(string text, Dictionary<string, string> protectedBlocks)
    {
        foreach (var kvp in protectedBlocks)
        {
            text = text.Replace(kvp.Key, kvp.Value);
        }
        return text;
    }

    /// <summary>
    /// Protects table, code block, link and user mention placeholders from further HTML processing
    /// </summary>
    /// <param name="text">Input text with placeholders</param>
    /// <param name="protectedBlocks">Dictionary receiving placeholder -> original text</param>
    /// <returns>Text with the placeholders replaced by protection markers</returns>
    private static string PreprocessForTablesAndEmojis(string text, Dictionary<string, string> protectedBlocks)
    {
        var placeholderIndex = 0;

        // Protect existing table placeholders (don't re-process)
        text = Regex.Replace(text, @"(\{\{TABLE_\d+_END\}\})",
            match =>
            {
                // The interpolated "{{" escapes to one brace, so this token is "{PROTECTED_0}".
                // The table and code placeholders are built from nested string literals and keep
                // double braces, e.g. "{{TABLE_0_END}}", which is the form the patterns here
                // match. The counter restarts at 0 on every call, and each caller restores its own
                // dictionary before returning, so tokens from different calls never meet.
                var placeholder = $"{{PROTECTED_{placeholderIndex}}}";
                protectedBlocks[placeholder] = match.Value;
                placeholderIndex++;
                return placeholder;
            });

        // Protect other placeholders and content that shouldn't be modified
        text = Regex.Replace(text, @"(\{\{CODE_BLOCK_\d+_END\}\})",
            match =>
            {
                var placeholder = $"{{PROTECTED_{placeholderIndex}}}";
                protectedBlocks[placeholder] = match.Value;
                placeholderIndex++;
                return placeholder;
            });

        text = Regex.Replace(text, @"(\{\{LINK_START\}\}.*?\{\{LINK_END\}\})",
            match =>
            {
                var placeholder = $"{{PROTECTED_{placeholderIndex}}}";
                protectedBlocks[placeholder] = match.Value;
                placeholderIndex++;
                return placeholder;
            });

        text = Regex.Replace(text, @"(\{\{USER_MENTION:.*?\}\})",
            match =>
            {
                var placeholder = $"{{PROTECTED_{placeholderIndex}}}";
                protectedBlocks[placeholder] = match.Value;
                placeholderIndex++;
                return placeholder;
            });

        return text;
    }

    #endregion

    #region Google Chat Format Validation

    /// <summary>
    /// Validates whether a string follows proper Google Chat formatting rules
    /// </summary>
    /// <param name="googleChatMessage">Message to validate</param>
    /// <returns>True if validation passes, false otherwise</returns>
    /// <remarks>
    /// Checks for balanced markdown symbols ensuring Google Chat won't display raw markdown symbols
    /// </remarks>
    public static bool ValidateGoogleChatFormat(string googleChatMessage)
    {
        // Null or empty text counts as valid.
        if (string.IsNullOrEmpty(googleChatMessage))
            return true;

        try
        {
            // Check for unmatched markdown symbols
            return IsMarkdownBalanced(googleChatMessage, '*') &&
                   IsMarkdownBalanced(googleChatMessage, '_') &&
                   IsMarkdownBalanced(googleChatMessage, '~') &&
                   IsMarkdownBalanced(googleChatMessage, '`');
        }
        catch
        {
            // Any exception during the checks reports the text as invalid.
            return false;
        }
    }

    /// <summary>
    /// Checks if markdown symbols are properly balanced in the text
    /// </summary>
    /// <param name="text">Text to check</param>
    /// <param name="symbol">Markdown symbol to check (*, _, ~, `)</param>
    /// <returns>True if markdown symbols are balanced, false otherwise</returns>
    private static bool IsMarkdownBalanced(string text, char symbol)
    {
        var count = 0;
        var inCodeBlock = false;

        for (int i = 0; i < text.Length; i++)
        {
            // Handle code blocks
            if (i + 2 < text.Length && text.Substring(i, 3) == "```")
            {
                inCodeBlock = !inCodeBlock;
                i += 2; // Skip the rest of the triple backticks
                continue;
            }

            if (!inCodeBlock && text[i] == symbol)
            {
                count++;
            }
        }

        // Only parity is checked, and every occurrence counts, including ones inside URLs. For
        // example, "*a* _b" passes for '*' but fails for '_'.
        return count % 2 == 0; // Even count means balanced
    }

    #endregion

    /// <summary>
    /// Adjacent mention nodes that refer to the same user
    /// </summary>
    private sealed class MentionGroup
    {
        /// <summary>
        /// Nodes are kept in document order. The first is replaced by the mention or its text and
        /// the rest are removed. Email is empty for groups built from unmapped ids.
        /// </summary>
        private List<HtmlNode> nodes;
        private string email;
        private string displayName;

        public List<HtmlNode> GetNodes()
        {
            return nodes;
        }

        public void SetNodes(List<HtmlNode> value)
        {
            nodes = value;
        }

        public string GetEmail()
        {
            return email;
        }

        public void SetEmail(string value)
        {
            email = value;
        }

        public string GetDisplayName()
        {
            return displayName;
        }

        public void SetDisplayName(string value)
        {
            displayName = value;
        }
    }
}
