/*
 * Carries the outcome of one batch item: its id, a numeric code, a reason, extra detail, a hash, a
 * fatal flag and an optional retry record.
 */
namespace MelveVia.Migrate.Migration.Core;

public class BatchResult
{
    private string _id;
    private int _code;
    private string _reason;
    private string _extraDetail;
    private bool _fatal;
    private FailedItemRetry _failedItem;
    /// <summary>
    /// Starts as the empty string, and the constructor also maps a null hash to the empty string,
    /// though the setter does not.
    /// </summary>
    private string _hash = string.Empty;

    public BatchResult()
    {
    }

    public BatchResult(string id, int code, string reason, string extraDetail = null, string hash = null, FailedItemRetry failedItem = null)
    {
        Id = id;
        Code = code;
        Reason = reason;
        // The constructor does not set Fatal, so it stays false until assigned.
        ExtraDetail = extraDetail;
        Hash = hash ?? string.Empty;
        FailedItem = failedItem;
    }


    public string Id
    {
        get => _id;
        set => _id = value;
    }

    public int Code
    {
        get => _code;
        set => _code = value;
    }

    public string Reason
    {
        get => _reason;
        set => _reason = value;
    }

    public string ExtraDetail
    {
        get => _extraDetail;
        set => _extraDetail = value;
    }

    public bool Fatal
    {
        get => _fatal;
        set => _fatal = value;
    }

    public FailedItemRetry FailedItem
    {
        get => _failedItem;
        set => _failedItem = value;
    }
    public string Hash
    {
        get => _hash;
        set => _hash = value;
    }
}
