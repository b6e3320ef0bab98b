namespace MelveVia.Migrate.Migration.Core.LicenseV2
{
    /// <summary>
    /// The request that consumes a licence for one user's migration at the licence tracker.
    /// </summary>
    public class UserLicArg
    {
        public string Key { get; set; }
        public string Domain { get; set; }
        public string UserId { get; set; }
        public string StableId { get; set; }
        public string Source { get; set; }
        public string Destination { get; set; }
    }
}
