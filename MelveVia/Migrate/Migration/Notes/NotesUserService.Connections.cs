namespace MelveVia.Migrate.Migration.Notes
{
    /// <summary>
    /// The local Names database whose connection documents map servers to their addresses, and
    /// the separator of the references a user holds.
    /// </summary>
    public partial class NotesUserService
    {
        private const string ServerConnectionForm = "names.nsf";
        private const string ServerFormMailServer = "Destination";
        private const string ServerFormDomain = "OptionalNetworkAddress";
        private const string ServerFormDomain2 = "DestinationDomain";
        private const string MultiValueSeperator = ";";
    }
}
