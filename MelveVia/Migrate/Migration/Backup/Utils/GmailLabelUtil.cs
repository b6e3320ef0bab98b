/*
 * Maps a Gmail message's label list onto the mail object's status flags and keeps the remaining
 * labels as its Labels list.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Migration.Core;

#endregion

namespace MelveVia.Migrate.Migration.Backup.Utils;

public static class GmailLabelUtil
  {
    /// <summary>
    /// These eight system labels become flags, so they are kept out of Labels.
    /// </summary>
    private static string[] blackList = new string[]
    {
      "UNREAD", "DRAFT", "STARRED", "INBOX", "SENT", "TRASH", "IMPORTANT",
      "SPAM"
    };

    public static void ProcessLabels(IList<string> labels, ref IInternalMailMessage mail)
    {
      // A null list counts as empty, so every flag but IsRead becomes false and Labels becomes an empty list.
      if (labels == null)
        labels = new List<string>();
      // Read state is inverted: ["INBOX"] gives IsRead true, while ["UNREAD"] gives false.
      mail.IsRead = !labels.Contains("UNREAD");
      mail.IsDraft = labels.Contains("DRAFT");
      mail.IsFlagged = labels.Contains("STARRED");
      mail.IsInbox = labels.Contains("INBOX");
      mail.IsSent = labels.Contains("SENT");
      mail.IsTrash = labels.Contains("TRASH");
      mail.IsImportant = labels.Contains("IMPORTANT");
      mail.IsSpam = labels.Contains("SPAM");
      // Matching is exact and case-sensitive, so ["INBOX", "Work"] yields ["Work"], but "inbox"
      // would be kept.
      mail.Labels = labels.Where(s => !blackList.Contains(s)).ToList();
    }
  }
