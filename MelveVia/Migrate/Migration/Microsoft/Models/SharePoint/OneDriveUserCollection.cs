/*
 * Mirrors a paged JSON response of users in the same shape as the group collection. Data unwraps
 * "d" into a ResultPage whose Results carry per-user fields and whose Next holds the "__next"
 * link. Fields absent from a record keep their defaults, such as 0, null or false.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Microsoft.Models.SharePoint
{
    public class OneDriveUserCollection
    {
        public class ResultPage
        {
            [JsonProperty("results")]
            public List<Result> Results { get; set; }

            [JsonProperty("__next")]
            public string Next { get; set; }
        }

        public class Data
        {
            [JsonProperty("d")]
            public ResultPage Page { get; set; }
        }

        public class Result
        {

            [JsonProperty("Id")]
            public int Id { get; set; }

            [JsonProperty("LoginName")]
            public string LoginName { get; set; }

            [JsonProperty("Title")]
            public string Title { get; set; }

            /// <summary>
            /// Kept as a raw int rather than an enum, so the numeric principal kind from the JSON
            /// passes through unmapped.
            /// </summary>
            [JsonProperty("PrincipalType")]
            public int PrincipalType { get; set; }

            [JsonProperty("Email")]
            public string Email { get; set; }

            /// <summary>
            /// An absent key leaves these flags false, the same as an explicit false in the JSON.
            /// </summary>
            [JsonProperty("IsSiteAdmin")]
            public bool IsSiteAdmin { get; set; }

            [JsonProperty("IsDomainGroup")]
            public bool IsDomainGroup { get; set; }
        }
    }
}
