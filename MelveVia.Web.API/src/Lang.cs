namespace MelveVia.Web.API
{
    /// <summary>
    /// Translates the portal's message keys. The resources that hold their texts are not in the
    /// repository: a key is its own text.
    /// </summary>
    public static class Lang
    {
        public static string Translate(string key) => key;
    }
}
