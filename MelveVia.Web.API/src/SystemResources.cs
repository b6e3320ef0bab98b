namespace MelveVia.Web.API
{
    /// <summary>
    /// Keys of the web API's system messages. The resources that hold their texts are not in the
    /// repository: each member gives its own name.
    /// </summary>
    public static class SystemResources
    {
        public static string ConfigurationId_Invalid => nameof(ConfigurationId_Invalid);

        public static string InputContainsMarkup => nameof(InputContainsMarkup);

        public static string User_NotExists => nameof(User_NotExists);
    }
}
