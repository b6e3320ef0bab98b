/// <summary>
/// Holds a set of address book entries and their total count as a string.
/// </summary>
internal sealed class AddressBookResponse
{
	public AddressBookEntry[] entry { get; set; }

	public string totalResults { get; set; }
}
