namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Texts of the engine's exceptions.
    /// </summary>
    public static class AppResources
    {
        public const string ExtraInfoError = "ExtraInfo cannot be set on this item.";
    }
}
