/*
 * Collects the results of processing one Vault export: archive files, per-account message CSV
 * results, Drive CSV results and errors. From these it derives whether an account got content, how
 * many items succeeded and how many failed. The lists start empty, while Name,
 * TempExportFolderPath and MessageErrors stay null until set. The count methods treat null lists
 * and errors as zero, but HasContent expects MessageCSVResults, DriveCSVResults and ArchiveFiles
 * to be non-null.
 */
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.Google.Vault;

public class ProcessedExportInfo
{
    private string name = null!;
    private List<VaultArchiveFileModel> archiveFiles = [];
    private string tempExportFolderPath = null!;
    private bool hasItemMetaData;
    private List<DriveCSVResult> driveCSVResults = [];
    private List<DriveCSVError> driveErrors = [];
    private List<MessageCSVResult> messageCSVResults = [];
    private Errors messageErrors = null!;

    public ProcessedExportInfo()
    {
    }

    public string Name
    {
        get
        {
            return name;
        }

        set
        {
            name = value;
        }
    }

    public List<VaultArchiveFileModel> ArchiveFiles
    {
        get
        {
            return archiveFiles;
        }

        set
        {
            archiveFiles = value;
        }
    }

    public string TempExportFolderPath
    {
        get
        {
            return tempExportFolderPath;
        }

        set
        {
            tempExportFolderPath = value;
        }
    }

    public bool HasItemMetaData
    {
        get
        {
            return hasItemMetaData;
        }

        set
        {
            hasItemMetaData = value;
        }
    }

    public List<DriveCSVResult> DriveCSVResults
    {
        get
        {
            return driveCSVResults;
        }

        set
        {
            driveCSVResults = value;
        }
    }

    public List<DriveCSVError> DriveErrors
    {
        get
        {
            return driveErrors;
        }

        set
        {
            driveErrors = value;
        }
    }

    public List<MessageCSVResult> MessageCSVResults
    {
        get
        {
            return messageCSVResults;
        }

        set
        {
            messageCSVResults = value;
        }
    }

    public Errors MessageErrors
    {
        get
        {
            return messageErrors;
        }

        set
        {
            messageErrors = value;
        }
    }

    /// <summary>
    /// Returns true only when HasItemMetaData is set and at least one of these holds: a matching
    /// message result has successes, a Drive result has a positive Count, or any archive file
    /// exists. A non-empty ArchiveFiles alone is enough when HasItemMetaData is true.
    /// </summary>
    public bool HasContent(string accountName)
    {
        ThrowIf.Argument.IsNull(accountName);

        return HasMessageItemsImported(accountName) || HasDriveItemsImported();
    }

    public int SuccessCount(string accountName)
    {
        ThrowIf.Argument.IsNull(accountName);

        // Example: message results for a@x with 5 and b@x with 3, Drive results with Counts 7 and
        // 2, and account "A@X" give 5 + 7 = 12. The email match ignores case, and only the first
        // Drive result is counted.
        return GetMessageSuccessCount(accountName) + GetDriveSuccessCount();
    }

    public int ErrorCount()
    {
        // Adds the message and chat error counts from the error summary to the number of
        // DriveErrors entries. Any null link in a chain contributes 0.
        return (MessageErrors?.Summary?.MessageErrorsSummary?.MessageErrorsCount ?? 0) +
               (MessageErrors?.Summary?.ChatErrorsSummary?.ChatErrorsCount ?? 0) +
               (DriveErrors?.Count() ?? 0);
    }

    private int GetMessageSuccessCount(string accountName)
    {
        // Takes the first result whose Email matches case-insensitively. Results with a null Email
        // never match, and no match gives 0.
        return MessageCSVResults?.FirstOrDefault(messageResult => messageResult.Email?.Equals(accountName, System.StringComparison.OrdinalIgnoreCase) ?? false)?.SuccessCount ?? 0;
    }

    private int GetDriveSuccessCount()
    {
        return DriveCSVResults?.FirstOrDefault()?.Count ?? 0;
    }

    private bool HasMessageItemsImported(string accountName)
    {
        return (MessageCSVResults.Any(messageResult => (messageResult.Email?.Equals(accountName, System.StringComparison.OrdinalIgnoreCase) ?? false) && messageResult.SuccessCount > 0) || ArchiveFiles.Any()) && HasItemMetaData;
    }

    private bool HasDriveItemsImported()
    {
        return (DriveCSVResults.Any(messageResult => messageResult.Count > 0) || ArchiveFiles.Any()) && HasItemMetaData;
    }
}
