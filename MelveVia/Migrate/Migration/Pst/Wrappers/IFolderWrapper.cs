/*
 * Defines a read-only view of a folder: id, name, container class, item count and subfolder flag.
 */
namespace MelveVia.Migrate.Migration.Pst.Wrappers
{
	public interface IFolderWrapper
	{
		long Id { get; }
		string DisplayName { get; }
		string ContainerClass { get; }
		int ItemCount { get; }
		bool HasSubFolders { get; }
	}

}
