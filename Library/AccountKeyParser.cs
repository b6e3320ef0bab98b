/*
 * Splits a link of the form resourceId:type:role into its three parts; any other part count yields
 * the whole link as a user resource with reader role.
 */
using MelveVia.Migrate.Migration.Core;


internal static class AccountKeyParser
{
    internal static void SplitAccountParts(string link, ref string resourceId, ref string type, ref string role)
    {
        string[] splitItem = link.Split(new char[] { ':' });
        if (splitItem.Length == 3)
        {
            resourceId = splitItem[0];
            type = splitItem[1];
            role = splitItem[2];
        }
        else
        {
            type = "user";
            resourceId = link;
            role = "reader";
        }
    }
}
