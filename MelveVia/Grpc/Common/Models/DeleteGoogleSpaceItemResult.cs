/*
 * Per-item outcome of a delete, holding the item id, a success flag and the exception message.
 */
namespace MelveVia.Grpc.Common.Models
{
    public class DeleteGoogleSpaceItemResult
    {
        public DeleteGoogleSpaceItemResult()
        {

        }

        public string ItemId { get; set; }
        public bool Success { get; set; }
        public string ExceptionMessage { get; set; }
    }
}
