namespace MelveVia.Migrate.Common;

/// <summary>
/// Plain holder pairing an identifier with a size.
/// </summary>
public class TableEntry
{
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
