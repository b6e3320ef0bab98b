namespace MelveVia.Migrate.Common;

/// <summary>
/// Plain holder pairing an identifier with a size.
/// </summary>
public class TableEntry
{
	/// <summary>
	/// Column of a document table holding the import (user) name the rows belong to.
	/// </summary>
	public const string TAG_IMPORT = "UserId";

	/// <summary>
	/// Column of a document table flagging the rows read from the original location. No stored
	/// class maps a column of this name yet.
	/// </summary>
	public const string TAG_ORIGINAL = "IsOriginal";

	private string _id;

	private int _size;

	public TableEntry()
	{
	}

	public string Id
	{
		get
		{
			return _id;
		}
		set
		{
			_id = value;
		}
	}

	public int Size
	{
		get
		{
			return _size;
		}
		set
		{
			_size = value;
		}
	}
}
