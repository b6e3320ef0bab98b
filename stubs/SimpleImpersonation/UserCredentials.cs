// Stand-in for the SimpleImpersonation package (not served): the logon that 032's Impersonator makes.
// It calls the Windows LogonUser API itself; like the package, it works on Windows only.
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace SimpleImpersonation;

/// <summary>Windows logon types (the values LogonUser takes).</summary>
public enum LogonType
{
    Interactive = 2,
    Network = 3
}

/// <summary>Windows logon providers (the values LogonUser takes).</summary>
public enum LogonProvider
{
    Default = 0
}

public class UserCredentials
{
    private readonly string _domain;
    private readonly string _username;
    private readonly string _password;

    /// <summary>The user name may carry its domain as "DOMAIN\user"; "user@domain" goes to Windows as it is.</summary>
    public UserCredentials(string username, string password)
    {
        if (string.IsNullOrEmpty(username))
        {
            throw new ArgumentException("A user name is required.", nameof(username));
        }

        var slash = username.IndexOf('\\');
        _domain = slash > 0 ? username.Substring(0, slash) : null;
        _username = slash > 0 ? username.Substring(slash + 1) : username;
        _password = password;
    }

    /// <summary>Logs the user on and returns the access token; a refused logon throws.</summary>
    public SafeAccessTokenHandle LogonUser(LogonType logonType, LogonProvider logonProvider = LogonProvider.Default)
    {
        if (!NativeLogonUser(_username, _domain, _password, (int)logonType, (int)logonProvider, out var token))
        {
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        return token;
    }

    [DllImport("advapi32.dll", EntryPoint = "LogonUserW", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool NativeLogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
        int dwLogonType, int dwLogonProvider, out SafeAccessTokenHandle phToken);
}
