/// <summary>
/// The iteration contracts that the hand-written sequences in Sequences implement and that
/// ResourceStrings walks: a collection hands out an enumerator, which advances, yields its current
/// value and is released when done. They are the missing half of Sequences and ResourceStrings.
/// </summary>
internal interface IEnumerableSource
{
    IEnumeratorBase CreateEnumerator();
}

internal interface IItemCollection<T> : IEnumerableSource
{
    IItemEnumerator<T> GetEnumerator();
}

internal interface IResourceReleaser
{
    void Release();
}

internal interface IEnumeratorBase
{
    bool Advance();

    object CurrentValue();

    void RewindCursor();
}

internal interface IItemEnumerator<T> : IResourceReleaser, IEnumeratorBase
{
    new T CurrentValue();
}

/// <summary>
/// Load flags of the string table; the static constructor of ResourceStrings sets bit 16.
/// </summary>
[System.Flags]
internal enum LoadMode
{
    None = 0
}
