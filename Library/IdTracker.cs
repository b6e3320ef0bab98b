/// <summary>
/// Keeps one current primary parent id and a set of collected ids; empty ids are ignored. Secondary
/// ids go straight into the set. A new primary id becomes current, and the previous current id
/// moves into the set. For example, primaries A, A, B leave current B and collected {A}.
/// </summary>
internal sealed class IdTracker
{
    private string? _currentId;
    private readonly HashSet<string> _collectedIds = new();

    public string? GetCurrentId()
    {
        return _currentId;
    }

    private void SetCurrentId(string id)
    {
        _currentId = id;
    }

    public HashSet<string> GetCollectedIds()
    {
        return _collectedIds;
    }

    public void AddId(string id, ParentFolderKind kind)
    {
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        if (kind == ParentFolderKind.Secondary)
        {
            GetCollectedIds().Add(id);
            return;
        }

        if (string.IsNullOrEmpty(GetCurrentId()))
        {
            SetCurrentId(id);
            return;
        }

        if (!GetCurrentId()!.Equals(id))
        {
            GetCollectedIds().Add(GetCurrentId()!);
            SetCurrentId(id);
        }
    }
}
