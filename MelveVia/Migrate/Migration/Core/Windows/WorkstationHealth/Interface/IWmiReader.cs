/*
 * Contract for creating and returning a populated default-constructible T.
 */
namespace MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Interface
{
    public interface IWmiReader
    {
        T Read<T>() where T : new();
    }
}
