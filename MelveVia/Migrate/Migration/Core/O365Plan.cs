using System.ComponentModel;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Which Microsoft 365 environment to connect to.
    /// </summary>
    public enum O365Plan
    {
        [Description("Office 365")]
        Default,
        [Description("Office 365 Germany")]
        Germany,
        [Description("Custom")]
        Custom,

        // Values that callers name and that had no member of their own.
        IMAP = 3,
    }
}
