/// <summary>
/// Wraps the contact array under the addressbook key for JSON.
/// </summary>
internal sealed class AddressBookContainer
{
	public AddressBookContact[] addressbook { get; set; }
}
