/*
 * Holds one log entry in encrypted form: a label, the job it belongs to, and the Iv and Content
 * strings. The type only carries these four values and does no decryption itself.
 */
using System;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models
{
    public class MigrationApiMessageEncrypted
    {
        private string _label;
        /// <summary>
        /// A missing job id leaves Guid.Empty.
        /// </summary>
        private Guid _jobId;
        private string _iv;
        private string _content;

        public string Label
        {
            get => _label;
            set => _label = value;
        }

        public Guid JobId
        {
            get => _jobId;
            set => _jobId = value;
        }

        public string Iv
        {
            get => _iv;
            set => _iv = value;
        }

        public string Content
        {
            get => _content;
            set => _content = value;
        }
    }
}
