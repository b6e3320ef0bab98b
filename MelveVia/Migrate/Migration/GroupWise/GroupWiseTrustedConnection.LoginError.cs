namespace MelveVia.Migrate.Migration.GroupWise
{
    /// <summary>
    /// The error half of the trusted connection: the code of the last failed trusted login.
    /// </summary>
    public partial class GroupWiseTrustedConnection
    {
        private int _loginError;

        /// <summary>
        /// The error code (HRESULT) the client gave for the last failed trusted login; 0 when none
        /// has failed.
        /// </summary>
        public int GetLoginError()
        {
            return _loginError;
        }
    }
}
