/*
 * Typed enumerator whose new GetCurrent returns T, hiding the object-returning version.
 */
using System.Runtime.CompilerServices;

internal interface ITypedEnumerator<T> : IUntypedEnumerator, IResettable
{
    [SpecialName]
    new T GetCurrent();
}
