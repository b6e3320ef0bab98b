namespace MelveVia.Web.API
{
    /// <summary>
    /// Gives a message key's text. The resources that hold the texts are not in the repository, so
    /// a key stands for its text.
    /// </summary>
    public static class Translator
    {
        public static string Translation(string key) => key;
    }
}
