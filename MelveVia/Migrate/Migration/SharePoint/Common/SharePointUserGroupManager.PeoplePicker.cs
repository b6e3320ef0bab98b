using MelveVia.Migrate.Migration.SharePoint.Common.Models;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

/// <summary>
/// The people picker half: reads the entities resolved so far by their claim key.
/// </summary>
public abstract partial class SharePointUserGroupManager
{
    /// <summary>
    /// Finds a resolved entity by its login (the claim key), without asking the site; keys are
    /// kept in lower case.
    /// </summary>
    private bool GetPeoplePickerByLogin(string login, out PeoplePicker peoplePicker)
    {
        peoplePicker = null;
        return !string.IsNullOrEmpty(login) && _userGroupPeoplePicker.TryGetValue(login.ToLower(), out peoplePicker);
    }
}
