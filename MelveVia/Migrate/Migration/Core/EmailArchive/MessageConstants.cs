namespace MelveVia.Migrate.Migration.Core.EmailArchive;

/// <summary>
/// Header names and separators of the messages read from a mail archive.
/// </summary>
public static class MessageConstants
{
    public const string MESSAGE_ID_HEADER = "Message-ID";

    /// <summary>
    /// The Gmail labels of a message in a Google Takeout or Vault mbox export.
    /// </summary>
    public const string LABEL_HEADER = "X-Gmail-Labels";

    /// <summary>
    /// The folder path that an archiving tool stores a message under.
    /// </summary>
    public const string PATH_HEADER = "X-Folder-Path";

    /// <summary>
    /// Joins a message id to the parts that make its key unique (folder path hash, import name).
    /// </summary>
    public const string MESSAGE_ID_DELIMITER = "_";

    public const string GOOGLE_LABEL_TRASH = "Trash";

    public const string RECOVERABLE_ITEMS_FOLDER_NAME = "Recoverable Items";
}
