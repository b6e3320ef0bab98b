namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Names an extended MAPI property to migrate: its property set GUID, its name and its type,
    /// all as text, the form the settings keep them in.
    /// </summary>
    public class ExtendedMapiPropertyName
    {
        public string Guid { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }
    }
}
