/*
 * Information kinds: None as zero, then two Google Marketplace cases.
 */
namespace MelveVia.Grpc.Common.Models.Enums
{
    public enum InformationType
    {
        None,
        GoogleMarketplaceNotInstalled,
        GoogleMarketplaceRegrantPermission
    }
}
