/*
 * Storage contract keyed by string Id: exists, save, load, delete.
 */
namespace MelveVia.Migrate.Migration.Core;

public interface IPersistable
{
    string Id { get; set; }

    bool Exists();
    bool Save();
    bool Save(bool allowUpdate);
    bool Load(string id);
    void Delete(string id);
}
