/// <summary>
/// One address book entry with uri, modification time and type as strings.
/// </summary>
internal sealed class AddressBookEntry
{
	public string uri { get; set; }

	public string lastmodified { get; set; }

	public string type { get; set; }
}
