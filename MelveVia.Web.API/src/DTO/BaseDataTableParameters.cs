/*
 * Bundles a paging offset and length, a search string, and a sort column and direction for table
 * queries.
 */
namespace MelveVia.Web.API.DTO
{
    public class BaseDataTableParameters
    {
        public int DisplayStart { get; set; }

        public int DisplayLength { get; set; }

        public string Search { get; set; }

        public string SortingColumn { get; set; }

        public string SortingDirection { get; set; }
    }
}
