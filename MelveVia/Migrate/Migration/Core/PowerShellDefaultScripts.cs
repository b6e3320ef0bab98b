/*
 * Holds PowerShell script templates as string constants for working with Exchange Online or an
 * on-premises Exchange server. The scripts open a session, check for a user or create one, and
 * close the session again. Bracketed tokens such as [!app-id] stand in the text where values
 * belong. The user scripts call Exchange cmdlets, so they rely on a session opened by one of the
 * init scripts, and the matching finalize script closes it.
 */
using System;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core
{
    public class PowerShellDefaultScripts
    {
        /// <summary>
        /// Loads the module at a fixed version and builds a certificate from base64 bytes. An empty
        /// password token selects the constructor without a password. Both success and failure
        /// return a string, with the exception text coming from the catch, so callers must read the
        /// output instead of expecting a thrown error.
        /// </summary>
        public const string Init = @"# Set this so that errors are thrown from Cmdlets
$ErrorActionPreference = 'Stop'
# Open the connection
try
{
Import-Module -Name ExchangeOnlineManagement -RequiredVersion 3.1.0 -Force

$certBytes = [System.Convert]::FromBase64String('[!certificate-base64-string]')
if(!'[!certificate-password]'){
$cert = new-object System.Security.Cryptography.X509Certificates.X509Certificate2 -ArgumentList @(,$certBytes)
Connect-ExchangeOnline -Certificate $cert -AppId [!app-id]  -Organization [!organization] -ShowBanner:$false
}
else{
$SecurePassword = ConvertTo-SecureString '[!certificate-password]' -AsPlainText -Force
$cert = new-object System.Security.Cryptography.X509Certificates.X509Certificate2($certBytes,$SecurePassword)
Connect-ExchangeOnline -Certificate $cert -CertificatePassword $SecurePassword -AppId [!app-id]  -Organization [!organization] -ShowBanner:$false
}

return 'exchange powershell session established'
}
catch
{
return $_.Exception.ToString()
}";
        /// <summary>
        /// Opens a remote session with Basic authentication and imports its cmdlets; -AllowClobber
        /// lets them replace commands of the same name. On failure only the exception message is
        /// returned.
        /// </summary>
        public const string InitOnPremise = @"# Set this so that errors are thrown from Cmdlets
$ErrorActionPreference = 'Stop'
# Open the connection
try
{
$sesh = New-PSSession -ConfigurationName Microsoft.Exchange -ConnectionUri [!ps-url] -credential (New-object -TypeName System.Management.Automation.PSCredential -argumentlist '[!admin-email]',(ConvertTo-SecureString '[!admin-password]' -AsPlainText -Force)) -Authentication Basic -AllowRedirection
# Import the session
$imp = Import-PSSession -Session $sesh -AllowClobber
return 'exchange powershell session established'
}
catch
{
return $_.Exception.Message
}";
        /// <summary>
        /// An import name that parses as a mail address equal to itself is kept. Otherwise the
        /// admin domain is appended, so a bare name such as sales becomes sales@ followed by the
        /// admin domain. With the Stop preference, Get-User throws if no user matches.
        /// </summary>
        public const string CheckUsers = @"# Set this so that errors are thrown from Cmdlets
$ErrorActionPreference = 'Stop'

#Check if import name is an email address
Function EmailAddress($email) 
{
      if(($email -as [System.Net.Mail.MailAddress]).Address -eq $email -and $email -ne $null){
          return $email 
      } else {
          return '[!user-importname]@[!admin-domain]'
      }
}
$emailAddress = EmailAddress '[!user-importname]'

# Check if a user exists
Function UserExists() {
    Get-User -Identity $emailAddress
}
UserExists
";
        /// <summary>
        /// The trap turns a failed Get-User into $false, so only a missing user leads to
        /// New-Mailbox. That mailbox is made a room when the user type is Resource, and the
        /// 30-second sleep follows only a creation.
        /// </summary>
        public const string CheckCreateUser = @"# Set this so that errors are thrown from Cmdlets
$ErrorActionPreference = 'Stop'

#Check if import name is an email address
Function EmailAddress($email) 
{
      if(($email -as [System.Net.Mail.MailAddress]).Address -eq $email -and $email -ne $null){
          return $email 
      } else {
          return '[!user-importname]@[!admin-domain]'
      }
}
$emailAddress = EmailAddress '[!user-importname]'

# Check if a user exists
Function UserExists() {
    trap {
        return $false
    }
    Get-User -Identity $emailAddress
    return $true;
}

# Create a user if it doesn't exist
Function CreateUser() {
    $ret = UserExists
    if ($ret -eq $false) {
        if ('[!user-type]' -eq 'Resource') {
            New-Mailbox -Name '[!user-givenname] [!user-familyname]' -FirstName '[!user-givenname]' -LastName '[!user-familyname]' -MicrosoftOnlineServicesID $emailAddress -Password (ConvertTo-SecureString -string '[!user-password]' -AsPlainText -Force) -Room
        } else {
            New-Mailbox -Name '[!user-givenname] [!user-familyname]' -FirstName '[!user-givenname]' -LastName '[!user-familyname]' -MicrosoftOnlineServicesID $emailAddress -Password (ConvertTo-SecureString -string '[!user-password]' -AsPlainText -Force)
        }
        # Allow some time for the account to become active
        Start-Sleep -s 30
    }
}

CreateUser
";
        /// <summary>
        /// Disconnects only when Get-PSSession returns a session.
        /// </summary>
        public const string Finalize = @"try
{
$foundSession = Get-PSSession
if($foundSession -ne $null) {
Disconnect-ExchangeOnline -Confirm:$false
}
}
catch
{
return $_.Exception.Message
}";
        /// <summary>
        /// Pipes every session into Remove-PSSession and returns the message if that throws.
        /// </summary>
        public const string FinalizeOnPremise = @"try
{
Get-PSSession | Remove-PSSession
}
catch
{
return $_.Exception.Message
}";
    }
}
