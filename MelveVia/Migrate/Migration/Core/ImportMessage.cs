namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Plain holder for a message identifier and its expanded size.
    /// </summary>
    public class ImportMessage : IImportMessage
    {
        private string _guid;
        private long _messageSize;

        /// <summary>
        /// Guid is null and MessageSize is zero until set.
        /// </summary>
        public ImportMessage() { }

        public string Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        /// <summary>
        /// The size in bytes of the RTF,that is, the size of the message in the OST once it has been expanded from being a .eml
        /// </summary>
        public long MessageSize
        {
            get { return _messageSize; }
            set { _messageSize = value; }
        }
    }
}
