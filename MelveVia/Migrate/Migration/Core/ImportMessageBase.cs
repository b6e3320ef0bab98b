namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Same shape as ImportMessage, with a constructor that sets both values at once.
    /// </summary>
    public class ImportMessageBase : IImportMessage
    {
        private long _messageSize;
        private string _guid;

        public ImportMessageBase() { }

        /// <summary>
        /// Values are stored as given; neither is checked for null or a negative size. A message
        /// whose size is not known (an item already uploaded) has size 0.
        /// </summary>
        public ImportMessageBase(string guid, long size = 0)
        {
            Guid = guid;
            MessageSize = size;
        }

        /// <summary>
        /// The size in bytes of the RTF,that is, the size of the message in the OST once it has been expanded from being a .eml
        /// </summary>
        public long MessageSize
        {
            get { return _messageSize; }
            set { _messageSize = value; }
        }

        public string Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }
    }
}
