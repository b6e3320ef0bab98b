/*
 * Helps with Chilkat email objects in two ways: it reads a message's date with a fixed fallback,
 * and it rewrites a message so its bodies list links to attachments already uploaded to cloud
 * storage. ModifyMessagesWithDocumentUris loads the message from its Rfc822Message bytes and edits
 * the plain-text and HTML bodies separately. It writes the MIME back to Rfc822Message only if one
 * of the bodies changed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Chilkat;
using MelveVia.Migrate.Common;
using NLog;
using StringBuilder = System.Text.StringBuilder;

namespace MelveVia.Migrate.Migration.Core;

public class EmailUtils
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private static readonly DateTime Epoch = new(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    /// <summary>
    /// Returns Epoch (1970-01-01 UTC) when email is null, when Chilkat's tick count is outside what
    /// DateTime can hold, or when reading throws; a failure is only logged as a warning. local
    /// chooses local or UTC ticks, and the resulting DateTime has Kind Unspecified, unlike the
    /// fallback.
    /// </summary>
    public static DateTime GetEmailDateTimeFromChilkat(Email email, bool local)
    {
        var returnDate = Epoch;
        try
        {
            if (email is not null)
            {
                var ticks = email.GetDt().GetAsDateTimeTicks(local);
                // Checking the range first avoids the exception the DateTime constructor throws
                // for corrupt dates.
                if (ticks >= DateTime.MinValue.Ticks && ticks <= DateTime.MaxValue.Ticks)
                {
                    returnDate = new DateTime(ticks);
                }
            }
        }
        catch (Exception exc)
        {
            Logger.Warn(exc, "Could not convert date time stamp to acceptable date. Could be bad email with long numbers.");
        }

        return returnDate;
    }
    
    public static void ModifyMessagesWithDocumentUris(IInternalMailMessage message, List<UploadedDocument> uploadedDocuments, DriveType driveType)
    {
        // With nothing uploaded, the message and its bytes are left untouched.
        if (uploadedDocuments is null || uploadedDocuments.Count == 0)
        {
            return;
        }

        var modified = false;
        // Loads the bodies from the stored bytes so that the edits below start from the current
        // Rfc822Message.
        message.SetFromMimeBytes(message.Rfc822Message);
        
        if (message.HasPlainTextBody())
        {
            var plainTextSb = new StringBuilder(message.GetPlainTextBody());
            plainTextSb.AppendWindowsEndOfLine();
            plainTextSb.AppendWindowsEndOfLine();
            plainTextSb.AppendWindowsEndOfLine($"The following attachments saved to{getCloudPlatformString(driveType)}:");

            // Each document adds one line in the form "FileName [DocumentUri]".
            foreach (var uploadedDocument in uploadedDocuments)
            {
                plainTextSb.AppendWindowsEndOfLine($"{uploadedDocument.FileName} [{uploadedDocument.DocumentUri}]");
            }

            plainTextSb.AppendWindowsEndOfLine();
            message.SetTextBody(plainTextSb.ToString(), "text");
            modified = true;
        }

        if (message.HasHtmlBody())
        {
            var htmlBody = message.GetHtmlBody();
            var htmlLinkSb = new StringBuilder();
            htmlLinkSb.Append($"<p>The following attachments saved to {getCloudPlatformString(driveType)}:</p>");
            htmlLinkSb.Append("<p>");
            // The separator is empty before the first link and "<br/>" after it. Two documents
            // give linkA<br/>linkB, with no trailing break.
            var seperator = string.Empty;
            foreach (var uploadedDocument in uploadedDocuments)
            {
                htmlLinkSb.Append(seperator);
                htmlLinkSb.Append($"<a href=\"{uploadedDocument.DocumentUri}\">{uploadedDocument.FileName}</a>");
                seperator = "<br/>";
            }

            htmlLinkSb.Append("</p>");
            // StringUtil.ModifyHtmlBody places the built link paragraph into the existing HTML.
            htmlBody = StringUtil.ModifyHtmlBody(htmlBody, htmlLinkSb);
            message.SetHtmlBody(htmlBody);
            modified = true;
        }

        // A message with neither body keeps its original Rfc822Message bytes.
        if (modified)
        {
            message.Rfc822Message = message.GetMimeBinary();
        }
    }

    /// <summary>
    /// The name starts with a space so it can follow "saved to" directly. Any DriveType not listed
    /// falls back to " Google Drive".
    /// </summary>
    private static string getCloudPlatformString(DriveType driveType)
    {
        string reportingCloudPlatform = " Google Drive";

        switch (driveType)
        {
            case DriveType.GoogleDrive:
                reportingCloudPlatform = " Google Drive";
                break;
            case DriveType.OneDrive:
                reportingCloudPlatform = " OneDrive";
                break;
            case DriveType.Azure:
                reportingCloudPlatform = " Azure";
                break;
            case DriveType.GoogleStorage:
                reportingCloudPlatform = " Google Storage";
                break;
            case DriveType.Amazon:
                reportingCloudPlatform = " Amazon S3";
                break;
        }

        return reportingCloudPlatform;
    }
}
