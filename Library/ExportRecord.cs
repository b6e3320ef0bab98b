/// <summary>
/// Record describing one exported item. The id and display name are fixed at construction; kind,
/// the enabled, hidden and pending flags, sort order, level and an optional last-modified time are
/// read and written through paired get and set methods. kind starts from a string fetched through
/// ResourceStrings.GetString when the object is created, the flags start false, the integers zero
/// and the time null. Setters store whatever they are given without checks, including a null kind.
/// </summary>
internal sealed class ExportRecord
{
    private readonly System.Guid recordId;

    private readonly string displayName;

    private string kind = ResourceStrings.GetString(1346601412);

    private bool enabled;

    private bool hidden;

    private int sortOrder;

    private int level;

    /// <summary>
    /// Null means no modification time is recorded.
    /// </summary>
    private System.Nullable<System.DateTime> lastModified;

    private bool pending;

    public ExportRecord(System.Guid recordId, string displayName)
    {
        this.recordId = recordId;
        this.displayName = displayName;
    }

    public System.Guid GetRecordId()
    {
        return this.recordId;
    }

    public string GetDisplayName()
    {
        return this.displayName;
    }

    public string GetKind()
    {
        return this.kind;
    }

    public void SetKind(string value)
    {
        this.kind = value;
    }

    public bool IsEnabled()
    {
        return this.enabled;
    }

    public void SetEnabled(bool value)
    {
        this.enabled = value;
    }

    public bool IsHidden()
    {
        return this.hidden;
    }

    public void SetHidden(bool value)
    {
        this.hidden = value;
    }

    public int GetSortOrder()
    {
        return this.sortOrder;
    }

    public void SetSortOrder(int value)
    {
        this.sortOrder = value;
    }

    public int GetLevel()
    {
        return this.level;
    }

    public void SetLevel(int value)
    {
        this.level = value;
    }

    public System.Nullable<System.DateTime> GetLastModified()
    {
        return this.lastModified;
    }

    public void SetLastModified(System.Nullable<System.DateTime> value)
    {
        this.lastModified = value;
    }

    public bool IsPending()
    {
        return this.pending;
    }

    public void SetPending(bool value)
    {
        this.pending = value;
    }
}
