/*
 * Holds display labels for contact fields such as websites, assistant, anniversary and relations,
 * together with enums for contact group kinds and phone number types. The phone types keep
 * camel-case names, and Enum.Parse is case-sensitive by default, so "workFax" parses while
 * "WorkFax" does not.
 */
namespace MelveVia.Migrate.Migration.Google.PeopleApi;

public static class PersonContactConstants
{
    public const string PERSONALWEBSITE = "Personal Web Site";
    public const string WORKWEBSITE = "Work Web Site";
    public const string ASSISTANT = "Assistant";
    public const string ASSISTANT_EMAIL = "Assistant Email";
    public const string ANNIVERSARY = "Anniversary";
    public const string OTHER = "Other";
    public const string SPOUSE = "Spouse";
    public const string MANAGER = "Manager";
}

public enum PersonContactGroupTypes
{
    GROUP_TYPE_UNSPECIFIED = 0,
    USER_CONTACT_GROUP = 1,
    SYSTEM_CONTACT_GROUP = 2
}

public enum PersonContactTypes
{
    home = 0,
    work = 1,
    mobile = 2,
    homeFax = 3,
    workFax = 4,
    otherFax = 5,
    pager = 6,
    workMobile = 7,
    workPager = 8,
    main = 9,
    googleVoice = 10,
    other = 11,
    voipNumber = 12,
    companyMain = 13,
    car = 14,
    assistant = 15,
    callback = 16,
    custom = 17
}
