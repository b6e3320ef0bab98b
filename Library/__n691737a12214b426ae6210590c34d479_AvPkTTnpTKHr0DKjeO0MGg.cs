/*
 * Extends the untyped iteration contracts with an initialization step and covariant typed results.
 */
#pragma warning disable 1591

interface IInitializable
{
    void Initialize();
}

interface ITypedIterator<out T> : IIterator, IInitializable
{
    new T Current();
}

interface ITypedIterable<out T> : IIterable
{
    ITypedIterator<T> GetEnumerator();
}
