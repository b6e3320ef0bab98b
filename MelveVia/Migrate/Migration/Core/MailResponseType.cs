namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// An attendee's response to a meeting, as the number stored beside the attendee's address.
    /// </summary>
    public static class MailResponseType
    {
        public const int None = 0;
        public const int Tentative = 2;
        public const int Accepted = 3;
        public const int Declined = 4;
    }
}
