/// <summary>
/// Non-generic enumerable whose only method returns an IUntypedEnumerator for iteration.
/// </summary>
internal interface IUntypedEnumerable
{
    IUntypedEnumerator GetUntypedEnumerator();
}
