namespace MelveVia.Migrate.Migration.Core.LicenseV2
{
    /// <summary>
    /// Explicit numbers keep stored licence values stable.
    /// </summary>
    public enum LicenseType
    {
        None = 0,
        Standard = 1,
        Flamingo = 2,
        StandardTrial = 3,
        FlamingoTrial = 4,
        StandardScanOnly = 5,
        FlamingoScanOnly = 6,

        // Other spellings that callers use for the values above.
        Trial = StandardTrial,
        Demo = FlamingoTrial,
        Undefined = None,
        Migrate = Standard,
    }
}
