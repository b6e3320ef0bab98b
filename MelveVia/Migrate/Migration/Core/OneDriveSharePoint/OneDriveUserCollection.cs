using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    /// <summary>
    /// JSON shape of a paged user list. Each Result sits under "d", in its "results" array.
    /// </summary>
    public class OneDriveUserCollection
    {
        /// <summary>
        /// Root object. The whole payload sits under the "d" key.
        /// </summary>
        public class Data
        {
            /// <summary>
            /// Gets or sets the D value.
            /// </summary>
            [JsonProperty("d")]
            public D D { get; set; }
        }

        /// <summary>
        /// One page of users. Next holds the "__next" link to the following page and is null on the
        /// last page.
        /// </summary>
        public class D
        {
            /// <summary>
            /// Gets or sets the Results value.
            /// </summary>
            [JsonProperty("results")]
            public List<Result> Results { get; set; }

            /// <summary>
            /// Gets or sets the Next value.
            /// </summary>
            [JsonProperty("__next")]
            public string Next { get; set; }
        }

        /// <summary>
        /// One user or group entry. PrincipalType is kept as a raw int, not mapped to an enum.
        /// </summary>
        public class Result
        {
            /// <summary>
            /// Gets or sets the Id value.
            /// </summary>
            [JsonProperty("Id")]
            public int Id { get; set; }

            /// <summary>
            /// Gets or sets the LoginName value.
            /// </summary>
            [JsonProperty("LoginName")]
            public string LoginName { get; set; }

            /// <summary>
            /// Gets or sets the Title value.
            /// </summary>
            [JsonProperty("Title")]
            public string Title { get; set; }

            /// <summary>
            /// Gets or sets the PrincipalType value.
            /// </summary>
            [JsonProperty("PrincipalType")]
            public int PrincipalType { get; set; }

            /// <summary>
            /// Gets or sets the Email value.
            /// </summary>
            [JsonProperty("Email")]
            public string Email { get; set; }

            /// <summary>
            /// Gets or sets the IsSiteAdmin value.
            /// </summary>
            [JsonProperty("IsSiteAdmin")]
            public bool IsSiteAdmin { get; set; }

            /// <summary>
            /// Gets or sets the IsDomainGroup value.
            /// </summary>
            [JsonProperty("IsDomainGroup")]
            public bool IsDomainGroup { get; set; }
        }
    }
}
