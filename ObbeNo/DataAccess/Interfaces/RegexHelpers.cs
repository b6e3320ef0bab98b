namespace ObbeNo.DataAccess.Interfaces;

/// <summary>
/// Patterns that connection settings are checked against.
/// </summary>
public static class RegexHelpers
{
    /// <summary>
    /// A DNS domain name of at least two labels, such as core.windows.net.
    /// </summary>
    public const string DomainNameRegex = @"^(?=.{1,253}$)([A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?\.)+[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?$";

    /// <summary>
    /// An Azure storage account name: 3 to 24 lower-case letters and digits.
    /// </summary>
    public const string StorageAccountNameRegex = "^[a-z0-9]{3,24}$";

    /// <summary>
    /// An Azure blob container or file share name: 3 to 63 lower-case letters, digits and single
    /// hyphens, starting and ending with a letter or digit.
    /// </summary>
    public const string ContainerNameRegex = "^(?!.*--)[a-z0-9][a-z0-9-]{1,61}[a-z0-9]$";

    /// <summary>
    /// An e-mail address: a local part, one @ and a domain with a dot.
    /// </summary>
    public const string ValidEmailRegex = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
}
