/*
 * Plain user record with names for both sides of a migration, a primary mail address and a set of
 * further addresses. Users are ordered by ImportUserName, so sorting BasicUser items needs that
 * name set on each one.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core;

public class BasicUser : IComparable, IComparable<BasicUser>
{
    private string _importUserName;
    private string _exportUserName;
    private string _mailAddress;
    /// <summary>
    /// Starts empty so callers can add to it without a null check, unless a caller assigns null.
    /// </summary>
    private HashSet<string> _mailAddresses = [];
    private string _forename;
    private string _surname;

    public BasicUser()
    {
    }

    public string Forename
    {
        get => _forename;
        set => _forename = value;
    }

    public string Surname
    {
        get => _surname;
        set => _surname = value;
    }

    public string ExportUserName
    {
        get => _exportUserName;
        set => _exportUserName = value;
    }

    public string ImportUserName
    {
        get => _importUserName;
        set => _importUserName = value;
    }

    public string MailAddress
    {
        get => _mailAddress;
        set => _mailAddress = value;
    }

    public HashSet<string> MailAddresses
    {
        get => _mailAddresses;
        set => _mailAddresses = value;
    }

    /// <summary>
    /// A null or non-BasicUser argument throws ArgumentException, and a null ImportUserName on this
    /// instance throws NullReferenceException.
    /// </summary>
    public int CompareTo(object obj)
    {
        var basicUser = obj as BasicUser;
        if (basicUser == null)
            throw new ArgumentException("Object passed is not a BasicUser");
        // string.CompareTo is culture-sensitive, so the order follows the current culture, not
        // ordinal code points.
        return _importUserName.CompareTo(basicUser.ImportUserName);
    }

    public int CompareTo(BasicUser user)
    {
        return _importUserName.CompareTo(user.ImportUserName);
    }
}
