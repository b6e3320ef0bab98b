/// <summary>
/// Generic enumerable that also meets the untyped contract, returning ITypedEnumerator&lt;T&gt;.
/// </summary>
internal interface ITypedEnumerable<T> : IUntypedEnumerable
{
    ITypedEnumerator<T> GetEnumerator();
}
