/*
 * Two rule set name constants whose letter case differs: Create is capitalized, while default is
 * lowercase.
 */
namespace MelveVia.Web.API.DTO.Request;

public static class PlatformConnectionRuleSets
{
    public const string Create = "Create";
    public const string Default = "default";
}
