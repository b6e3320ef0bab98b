/*
 * Mirrors a paged JSON response of groups. Data unwraps the top-level "d" object into a
 * ResultPage, which holds the group Results and a "__next" link to the following page. Each Result
 * maps one group's ID, login name, title, description and member IDs.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Microsoft.Models.SharePoint
{
    public class OneDriveGroupCollection
    {
        public class ResultPage
        {
            [JsonProperty("results")]
            public List<Result> Results { get; set; }

            /// <summary>
            /// Holds the link to the next page of results; it is null when the JSON has no "__next"
            /// key.
            /// </summary>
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
            /// <summary>
            /// Has no JsonProperty attribute, so it binds by its own name and stays null when the
            /// response lacks that key.
            /// </summary>
            public List<int> Members { get; set; }

            [JsonProperty("Id")]
            public int Id { get; set; }

            [JsonProperty("LoginName")]
            public string LoginName { get; set; }

            [JsonProperty("Title")]
            public string Title { get; set; }

            [JsonProperty("Description")]
            public string Description { get; set; }
        }
    }
}
