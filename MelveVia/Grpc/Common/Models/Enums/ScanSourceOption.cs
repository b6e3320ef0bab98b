using System.ComponentModel;

namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary> Determines which item types to scan the source for in an environment scan. </summary>
    public enum ScanSourceOption
    {
        /// <summary>
        /// Both is 0, the default, and shows as "All".
        /// </summary>
        [Description("All")]
        Both,
        [Description("Email")]
        Email,
        [Description("File")]
        File,

        // Other spellings that callers use for the values above.
        FileAndMail = Both,
        File_And_User = Both,
        User = Email,
    }
}
