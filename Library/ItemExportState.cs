/*
 * Holds mutable per-item export progress: an upload cursor, whether items remain, the current
 * document record, a completion flag and the last message. Each value is read and written through
 * paired Get/Set methods with no validation or locking. All fields start at their defaults, null
 * or false.
 */
using MelveVia.Migrate.Migration.Core;

#nullable disable

internal sealed class ItemExportState
{
    private UploadState _cursor;

    private bool _hasPendingItems;

    private InternalDocumentRecord _documentRecord;

    private bool _isComplete;

    private string _lastMessage;

    public ItemExportState()
    {
    }

    public UploadState GetCursor()
    {
        return _cursor;
    }

    public void SetCursor(UploadState cursor)
    {
        _cursor = cursor;
    }

    public bool GetHasPendingItems()
    {
        return _hasPendingItems;
    }

    public void SetHasPendingItems(bool hasPendingItems)
    {
        _hasPendingItems = hasPendingItems;
    }

    public InternalDocumentRecord GetDocumentRecord()
    {
        return _documentRecord;
    }

    public void SetDocumentRecord(InternalDocumentRecord documentRecord)
    {
        _documentRecord = documentRecord;
    }

    public bool GetIsComplete()
    {
        return _isComplete;
    }

    public void SetIsComplete(bool isComplete)
    {
        _isComplete = isComplete;
    }

    public string GetLastMessage()
    {
        return _lastMessage;
    }

    public void SetLastMessage(string lastMessage)
    {
        _lastMessage = lastMessage;
    }
}
