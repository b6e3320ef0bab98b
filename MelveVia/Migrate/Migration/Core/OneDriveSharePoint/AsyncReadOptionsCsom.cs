/*
 * Flags and a change token that choose what an asynchronous read includes. Every flag defaults to
 * false and the token to null until set.
 */
namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    public class AsyncReadOptionsCsom
    {
        private bool m_includeDirectDescendantsOnly;
        private bool m_includeExtendedMetadata;
        private bool m_includeSecurity;
        private bool m_includeVersions;
        private string m_startChangeToken;
        private bool m_includePermission;

        public bool IncludeDirectDescendantsOnly
        {
            get
            {
                return m_includeDirectDescendantsOnly;
            }
            set
            {
                m_includeDirectDescendantsOnly = value;
            }
        }

        public bool IncludeExtendedMetadata
        {
            get
            {
                return m_includeExtendedMetadata;
            }
            set
            {
                m_includeExtendedMetadata = value;
            }
        }
        public bool IncludeSecurity
        {
            get
            {
                return m_includeSecurity;
            }
            set
            {
                m_includeSecurity = value;
            }
        }


        public bool IncludeVersions
        {
            get
            {
                return m_includeVersions;
            }
            set
            {
                m_includeVersions = value;
            }
        }

        /// <summary>
        /// Passed through unchanged; this class never parses or checks it.
        /// </summary>
        public string StartChangeToken
        {
            get
            {
                return m_startChangeToken;
            }
            set
            {
                m_startChangeToken = value;
            }
        }

        /// <summary>
        /// Independent of IncludeSecurity; setting one flag never changes the other.
        /// </summary>
        public bool IncludePermission
        {
            get { return m_includePermission; }
            set { m_includePermission = value; }
        }
    }
}
