/// <summary>
/// The contacts server's list of a user's address books. Lower-case property name is serialized
/// unchanged as the JSON member name.
/// </summary>
internal sealed class AddressBookListResponse
{
	public AddressBookItem[] addressbook { get; set; }
}
