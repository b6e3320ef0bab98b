/// <summary>
/// One address book of the list: its uri and its display name. Lower-case property names are
/// serialized unchanged as the JSON member names.
/// </summary>
internal sealed class AddressBookItem
{
	public string uri { get; set; }

	public string displayname { get; set; }
}
