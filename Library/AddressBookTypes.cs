/// <summary>
/// The address books that Notes contacts and groups are filed in.
/// </summary>
internal static class AddressBookTypes
{
    public const string SHARED = "Shared";
}
