namespace MelveVia.Migrate.Common
{
    public partial class ConnectionStringHelper
    {
        /// <summary>
        /// Where Parse stands in the connection string: reading a key, reading a value, inside a
        /// quoted value, or just after its closing quote.
        /// </summary>
        private enum State
        {
            StartKeyPart,
            StartValuePart,
            InDoubleQuote,
            InSingleQuote,
            EndingQuote
        }
    }
}
