// ReSharper disable CheckNamespace

namespace MelveVia.Migrate.Migration.PowerShell
{
    /// <summary>
    /// Connection settings of Exchange Online remote PowerShell.
    /// </summary>
    public static class O365Connector
    {
        /// <summary>
        /// The Exchange Online PowerShell endpoint, passed as the Uri parameter of the init scripts.
        /// </summary>
        public const string DefaultOfficeUri = "https://outlook.office365.com/powershell-liveid/";
    }
}
