namespace MelveVia.Migrate.Migration.Core.InternalObjects
{
    using System.Collections.Generic;

    /// <summary>
    /// Represents the mail delegate settings rehydrated from i.e. Exchange.
    /// </summary>
    public class InternalMailDelegateSettings : InternalBase
    {
        private string _id;

        /// <summary>
        /// Stays null until set; neither constructor fills it.
        /// </summary>
        private string _mailboxIdentity;

        /// <summary>
        /// The three delegate lists start empty, so an account with no delegates of a kind saves an
        /// empty list, not null.
        /// </summary>
        private List<string> _sendAsDelegates = new List<string>();

        private List<string> _sendOnBehalfDelegates = new List<string>();

        private List<string> _fullAccessDelegates = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalMailDelegateSettings"/> class.
        /// </summary>
        public InternalMailDelegateSettings()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalMailDelegateSettings"/> class.
        /// </summary>
        /// <param name="configuration"> - Configuration - Database type + connection string and other helpful stuff.</param>
        /// <param name="userId">the mail uid of the mail delegate.</param>
        public InternalMailDelegateSettings(Configuration configuration, string userId)
            : base(configuration, userId)
        {
            // The key of the record is the user id passed in, so each user has at most one
            // delegate settings record.
            Id = userId;
        }

        /// <inheritdoc/>
        [Common.PrimaryKeyAttribute(true, false, false)]
        public override string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Gets or sets the mailbox identity.
        /// </summary>
        public string MailboxIdentity
        {
            get { return _mailboxIdentity; }
            set { _mailboxIdentity = value; }
        }

        /// <summary>
        /// Gets or sets the list of send-as delegates.
        /// </summary>
        public List<string> SendAsDelegates
        {
            get { return _sendAsDelegates; }
            set { _sendAsDelegates = value; }
        }

        /// <summary>
        /// Gets or sets the list of send-on-behalf delegates.
        /// </summary>
        public List<string> SendOnBehalfDelegates
        {
            get { return _sendOnBehalfDelegates; }
            set { _sendOnBehalfDelegates = value; }
        }

        /// <summary>
        /// Gets or sets the list of full access delegates.
        /// </summary>
        public List<string> FullAccessDelegates
        {
            get { return _fullAccessDelegates; }
            set { _fullAccessDelegates = value; }
        }
    }
}
