/*
 * Wraps an ItemToScan read-only and copies its ExportUserName into the settable SiteUrl at
 * construction; a null item throws NullReferenceException.
 */
namespace MelveVia.Grpc.Common.Models
{
    public class SharePointItemContext
    {
        private readonly ItemToScan _item;

        public SharePointItemContext(ItemToScan item)
        {
            _item = item;
            SiteUrl = item.ExportUserName;
        }

        public ItemToScan Item => _item;

        public string SiteUrl { get; set; }
    }
}
