/*
 * A mutable record of one time zone's Windows id, Windows display text and Olson id, filled by
 * TimeZoneUtil; any field may be null.
 */
namespace MelveVia.Migrate.Common;

public class TimeZoneDetail
{
	private string? _windowsName;

	private string? _windowsDisplayName;

	private string? _olsonId;

	public TimeZoneDetail()
	{
	}

	public string? WindowsName
	{
		get
		{
			return _windowsName;
		}
		set
		{
			_windowsName = value;
		}
	}

	public string? WindowsDisplayName
	{
		get
		{
			return _windowsDisplayName;
		}
		set
		{
			_windowsDisplayName = value;
		}
	}

	public string? OlsonId
	{
		get
		{
			return _olsonId;
		}
		set
		{
			_olsonId = value;
		}
	}
}
