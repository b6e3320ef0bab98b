// The sequence and cursor interfaces that SequenceGenerators implements and StringResolver walks
// (the shapes of IEnumerable<T>, IEnumerable, IEnumerator<T>, IDisposable and IEnumerator under
// the names this part gives them). They sit in the Box namespace with SequenceGenerators, apart
// from the global ones of the same names in 014 and 038, which have other members.
namespace MelveVia.Migrate.Migration.Box
{
    internal interface IEnumeratorProvider
    {
        IEnumerator GetCursor();
    }

    internal interface IIterable<T> : IEnumeratorProvider
    {
        ITypedEnumerator<T> GetEnumerator();
    }

    internal interface IRefreshable
    {
        void Dispose();
    }

    internal interface IEnumerator
    {
        bool MoveNext();

        object Current();

        void Reset();
    }

    internal interface ITypedEnumerator<T> : IRefreshable, IEnumerator
    {
        new T Current();
    }
}
