namespace MelveVia.Migrate.Migration.SharePoint.Common.Models
{
    /// <summary>
    /// One entity the site's people picker resolved for an address: its claim key, display text and
    /// kind (empty when the site could not resolve it).
    /// </summary>
    public class PeoplePicker
    {
        public string Key { get; set; }

        public string DisplayText { get; set; }

        public bool IsResolved { get; set; }

        public string EntityType { get; set; }
    }
}
