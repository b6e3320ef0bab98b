/*
 * A plain holder for an attachment's id, display name and content type. It has no serialization
 * attributes and no behaviour.
 */
namespace MelveVia.Migrate.Migration.Core.InternalObjects
{
    public class ChatAttachment
    {
        /// <summary>
        /// None of the fields has an initializer, so all three properties are null until assigned.
        /// By contrast, the namespace-level HostedContent starts with empty values.
        /// </summary>
        private string id;
        private string name;
        private string contentType;

        public ChatAttachment() : base()
        {
        }

        public string Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public string ContentType
        {
            get
            {
                return this.contentType;
            }
            set
            {
                this.contentType = value;
            }
        }
    }
}
