/*
 * Supplies one extra untyped value through a single parameterless method.
 */
namespace MelveVia.Migrate.Common.Exceptions
{
    public interface ICustomExceptionValueProvider
    {
        object GetCustomExceptionValue();
    }
}
