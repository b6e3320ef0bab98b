/*
 * License kinds numbered 1 to 6 after None: Standard or Flamingo, each plain, trial or scan-only.
 */
namespace MelveVia.Grpc.Common.Models.Enums
{
    public enum LicenseType
    {
        None,
        Standard = 1,
        Flamingo = 2,
        StandardTrial = 3,
        FlamingoTrial = 4,
        StandardScanOnly = 5,
        FlamingoScanOnly = 6
    }
}
