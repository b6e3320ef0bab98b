/*
 * Generic envelope for paged REST list replies, holding the page's items and the cursor for the
 * next page.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.GroupWise
{
    public class ResultInfo
    {
        public string? NextId { get; set; }
    }

    public class ApiListResponse<T>
    {
        public List<T>? Object { get; set; }
        public ResultInfo? ResultInfo { get; set; }
    }
}
