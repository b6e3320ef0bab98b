namespace MelveVia.Migrate.Migration.Core.LicenseV2
{
    /// <summary>
    /// Whether a domain's licence is still in force, as the licence tracker reports it.
    /// </summary>
    public enum AccountBalance
    {
        Active,
        Expired,
        ExpiredTrial
    }
}
