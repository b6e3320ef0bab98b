using Domino;

namespace MelveVia.Migrate.Migration.Notes
{
    /// <summary>
    /// Reads the item that a Notes document holds, under the given identifier.
    /// </summary>
    public delegate object ItemReader(NotesDocument doc, string identifier);
}
