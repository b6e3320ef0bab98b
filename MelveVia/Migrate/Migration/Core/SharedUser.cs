/*
 * Holds one calendar sharing entry, made of an email, a numeric security mask and a permission
 * level, and converts it to and from the colon-separated text "email:mask:level".
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core;

public class SharedUser
{
    /// <summary>
    /// Defaults to InternalCalendar.RIGHTS_READ, so an entry built without a mask carries that
    /// value.
    /// </summary>
    private int _securityMask = InternalCalendar.RIGHTS_READ;

    public string? EmailAddress { get; set; }

    public int SecurityMask
    {
        get => _securityMask;
        set => _securityMask = value;
    }

    private CalendarPermissionLevel _permissionLevel = CalendarPermissionLevel.None;

    public CalendarPermissionLevel PermissionLevel
    {
        get => _permissionLevel;
        set => _permissionLevel = value;
    }

    /// <summary>
    /// Text that does not parse leaves the current level unchanged instead of throwing.
    /// </summary>
    public void TrySetPermissionLevel(string strPerm)
    {
        try
        {
            PermissionLevel = Enum<CalendarPermissionLevel>.Parse(strPerm);
        }
        catch
        {
            // do nothing
        }
    }

    public static SharedUser? FromString(string userStr)
    {
        if (!string.IsNullOrEmpty(userStr))
        {
            SharedUser user = new();
            var strArray = userStr.Split(':');
            if (strArray.Length > 1 && strArray[0].IsValidEmail())
            {
                user.EmailAddress = strArray[0];
                if (int.TryParse(strArray[1], out var result))
                {
                    user.SecurityMask = result;
                    if (strArray.Length > 2)
                    {
                        try
                        {
                            user.PermissionLevel = Enum<CalendarPermissionLevel>.Parse(strArray[2]);
                        }
                        catch
                        {
                            // do nothing
                        }
                    }

                    return user;
                }
            }
        }

        return null;
    }

    public override string ToString() => $"{EmailAddress}:{SecurityMask}:{PermissionLevel.ToString()}";
}
