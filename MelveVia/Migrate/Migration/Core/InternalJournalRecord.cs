using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Journal message record; the recipient lists start out empty and the Add methods skip
    /// duplicates.
    /// </summary>
    public class InternalJournalRecord : InternalBase
    {
        #region Private Variables
        private string recipient = string.Empty;
        private string sender = string.Empty;
        private string subject = string.Empty;
        private List<string> toRecipients = new List<string>();
        private List<string> ccRecipients = new List<string>();
        private List<string> bccRecipients = new List<string>();
        #endregion

        #region Constructor
        public InternalJournalRecord( Configuration configuration,
                                      string userId )
            : base( configuration, userId )
        {
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Kept for older data; new code fills the To, Cc and Bcc lists.
        /// </summary>
        [Obsolete("Use the list recipient properties")]
        public string Recipient
        {
            get { return recipient; }
            set { recipient = value; }
        }

        public string Sender
        {
            get { return sender; }
            set { sender = value; }
        }

        public string Subject
        {
            get { return subject; }
            set { subject = value; }
        }

        /// <summary>
        /// Contains the list of TO recipients that should receive the message
        /// </summary>
        public List<string> ToRecipients
        {
            get { return ( toRecipients ); }
            set { toRecipients = value; }
        }

        /// <summary>
        /// Contains the list of CC recipients that should receive the message
        /// </summary>
        public List<string> CcRecipients
        {
            get { return ( ccRecipients ); }
            set { ccRecipients = value; }
        }

        /// <summary>
        /// Contains the list of BCC recipients that should receive the message
        /// </summary>
        public List<string> BccRecipients
        {
            get { return ( bccRecipients ); }
            set { bccRecipients = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Adds a recipient to the TO list
        /// </summary>
        /// <param name="to"></param>
        public void AddTo( string to )
        {
            // The check is case-sensitive, so addresses that differ only in case are both added.
            if ( !ToRecipients.Contains( to ) )
            {
                ToRecipients.Add( to );
            }
        }

        /// <summary>
        /// Adds a recipient to the CC list
        /// </summary>
        /// <param name="cc"></param>
        public void AddCc( string cc )
        {
            if ( !CcRecipients.Contains( cc ) )
            {
                CcRecipients.Add( cc );
            }
        }

        /// <summary>
        /// Adds a recipient to the BCC 
        /// </summary>
        /// <param name="bcc"></param>
        public void AddBcc( string bcc )
        {
            if ( !BccRecipients.Contains( bcc ) )
            {
                BccRecipients.Add( bcc );
            }
        }

        public virtual void Delete()
        {
            // Accessors are created on first use so that Delete works on an object that has not
            // been loaded.
            if ( _dbAccess == null )
            {
                CreateDbAccessors( UserId );
            }

            _dbAccess.Delete( Id );
        }
        #endregion
    }
}
