namespace MelveVia.Migrate.Migration.ExchangeWS;

/// <summary>Ids of the Microsoft 365 groups and teams the Exchange import creates.</summary>
public static class GroupHelper
{
    /// <summary>
    /// The group's address: a name that already holds an address is kept, any other gets the
    /// import domain ("sales", "contoso.com" gives "sales@contoso.com").
    /// </summary>
    public static string GetGroupId(string importName, string importDomain)
    {
        if (string.IsNullOrEmpty(importName) || importName.Contains('@') || string.IsNullOrEmpty(importDomain))
        {
            return importName;
        }

        return $"{importName}@{importDomain}";
    }
}
