/*
 * Defines untyped iteration, where an iterable hands out resettable iterators that return objects.
 */
#pragma warning disable 1591

interface IIterable
{
    IIterator GetIterator();
}

interface IIterator
{
    void Reset();
    object Current();
    bool MoveNext();
}
