/// <summary>
/// Holds the uri of one contact in an address book list.
/// </summary>
internal sealed class AddressBookContact
{
	public string uri { get; set; }
}
