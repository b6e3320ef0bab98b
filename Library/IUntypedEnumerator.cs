/// <summary>
/// Non-generic enumerator: MoveNext advances, GetCurrent yields object, ResetEnumerator resets.
/// </summary>
internal interface IUntypedEnumerator
{
    bool MoveNext();

    object GetCurrent();

    void ResetEnumerator();
}
