namespace MelveVia.Migrate.Migration.ExchangeWS.PowerShell;

/// <summary>
///     Commands required to connect to Office365 Powershell
/// </summary>
public class Commands
{
    /// <summary>
    ///     Command for connecting to Office365
    /// </summary>
    public const string NewSession = "New-PSSession -ConfigurationName Microsoft.Exchange -ConnectionUri {0} -credential (New-object -TypeName System.Management.Automation.PSCredential -argumentlist '{1}',(ConvertTo-SecureString '{2}' -AsPlainText -Force)) -Authentication {3} -AllowRedirection {4}";

    /// <summary>
    ///     Command to get mailbox user information
    /// </summary>
    public const string GetUser = "Get-User {0}";

    /// <summary>
    ///     Command to get mailbox information
    /// </summary>
    public const string GetMailbox = "Get-Mailbox {0}";

    /// <summary>
    ///     Command to get mailbox personal information such as first name and last name
    /// </summary>
    public const string GetAllMailboxDetails = "Get-Mailbox | select @{Name=\"FirstName\";Expression={(Get-User $_.UserPrincipalName).FirstName}},@{Name=\"LastName\";Expression={(Get-User $_.UserPrincipalName).LastName}},RecipientTypeDetails,UserPrincipalName,PrimarySmtpAddress";

    /// <summary>
    ///     Command to set the user information
    /// </summary>
    public const string SetUser = "Set-User -Identity {0} {1}";

    /// <summary>
    ///     Command to create mailbox user with MicrosoftOnlineServicesID
    /// </summary>
    public const string CreateMailboxWithNewId365 = "New-Mailbox -Name '{0}' -MicrosoftOnlineServicesID {1} -Password (ConvertTo-SecureString -string '{2}' -AsPlainText -Force)";

    /// <summary>
    ///     Command to create mailbox user without password information
    /// </summary>
    public const string CreateMailboxWithExistingId365 = "New-Mailbox -Name '{0}' -MicrosoftOnlineServicesID {1} -UseExistingMicrosoftOnlineServicesID";

    /// <summary>
    ///     Command to create mailbox user with username and password information
    /// </summary>
    public const string CreateMailboxWithNewId = "New-Mailbox -Name '{0}' -UserPrincipalName '{1}' -Password (ConvertTo-SecureString -string '{2}' -AsPlainText -Force)";

    /// <summary>
    ///     Command to enable the mailbox (make the mailbox active)
    /// </summary>
    public const string EnableMailbox = "Enable-Mailbox -Identity '{0}'";
}
