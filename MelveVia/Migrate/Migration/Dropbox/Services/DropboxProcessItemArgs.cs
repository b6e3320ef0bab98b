/*
 * Bundles the item and folder callbacks with the traversal state for one folder listing entry. The
 * callbacks and the recursive flag are fixed by the constructor through private setters. Path,
 * depth, entry, alternate-root, root-item and test-connection values stay publicly settable.
 */
using MelveVia.Migrate.Migration.Dropbox.Export;
using MelveVia.Migrate.Migration.Dropbox.Models.V2;

namespace MelveVia.Migrate.Migration.Dropbox.Services;

public class DropboxProcessItemArgs
{
	private DropboxUserExporter.ProcessDropboxItemDelegate processItem;
	private DropboxUserExporter.ProcessDropboxFolderDelegate processFolder;
	private string folderPath;
	private bool hasAlternateRoot;
	private int folderDepth;
	private DropboxListFolder.ListFolderEntry entry;
	private bool recursive;
	private bool isRootItem;
	private bool isTestConnection;

	/// <summary>
	/// Neither delegate is checked for null here. FolderPath starts null, FolderDepth starts at 0,
	/// and HasAlternateRoot, IsRootItem and IsTestConnection start false until a caller sets them.
	/// </summary>
	public DropboxProcessItemArgs(DropboxUserExporter.ProcessDropboxItemDelegate processItem, DropboxUserExporter.ProcessDropboxFolderDelegate processFolder, bool recursive)
	{
		this.ProcessItem = processItem;
		this.ProcessFolder = processFolder;
		this.Recursive = recursive;
	}

	public DropboxUserExporter.ProcessDropboxItemDelegate ProcessItem
	{
		get
		{
			return this.processItem;
		}
		private set
		{
			this.processItem = value;
		}
	}

	public DropboxUserExporter.ProcessDropboxFolderDelegate ProcessFolder
	{
		get
		{
			return this.processFolder;
		}
		private set
		{
			this.processFolder = value;
		}
	}

	public string FolderPath
	{
		get
		{
			return this.folderPath;
		}
		set
		{
			this.folderPath = value;
		}
	}

	public bool HasAlternateRoot
	{
		get
		{
			return this.hasAlternateRoot;
		}
		set
		{
			this.hasAlternateRoot = value;
		}
	}

	/// <summary>
	/// A plain counter with no bounds. Nothing here increments it or limits its range.
	/// </summary>
	public int FolderDepth
	{
		get
		{
			return this.folderDepth;
		}
		set
		{
			this.folderDepth = value;
		}
	}

	/// <summary>
	/// Holds the listing entry currently being processed, and is null until assigned.
	/// </summary>
	public DropboxListFolder.ListFolderEntry Entry
	{
		get
		{
			return this.entry;
		}
		set
		{
			this.entry = value;
		}
	}

	public bool Recursive
	{
		get
		{
			return this.recursive;
		}
		private set
		{
			this.recursive = value;
		}
	}

	public bool IsRootItem
	{
		get
		{
			return this.isRootItem;
		}
		set
		{
			this.isRootItem = value;
		}
	}

	public bool IsTestConnection
	{
		get
		{
			return this.isTestConnection;
		}
		set
		{
			this.isTestConnection = value;
		}
	}
}
