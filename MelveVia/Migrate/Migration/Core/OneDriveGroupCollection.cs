/*
 * Newtonsoft.Json classes that mirror a verbose OData response listing groups, as returned by the
 * SharePoint REST API. Deserialization starts at Data, whose "d" object holds one page of Result
 * entries and an optional "__next" link. Each Result carries the group's scalar settings. Owner
 * and Users arrive only as "__deferred" wrappers holding a URI, so fetching them takes a separate
 * request to that URI.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core
{
    public class OneDriveGroupCollection
    {
        /// <summary>
        /// Payload of the "d" key. Next stays null when the response has no "__next" link, which in
        /// OData verbose responses points to the following page of results.
        /// </summary>
        public class D
        {
            [JsonProperty("results")] 
            public List<OneDriveGroupCollection.Result> Results { get; set; }

            [JsonProperty("__next")] 
            public string Next { get; set; }
        }

        /// <summary>
        /// Root type to deserialize the whole response body into.
        /// </summary>
        public class Data
        {
            [JsonProperty("d")] 
            public OneDriveGroupCollection.D D { get; set; }
        }

        /// <summary>
        /// Same shape as Deferred2; Owner uses this one and Users uses Deferred2, so changing one
        /// leaves the other as it is.
        /// </summary>
        public class Deferred
        {
            [JsonProperty("uri")] 
            public string Uri { get; set; }
        }

        public class Deferred2
        {
            [JsonProperty("uri")] 
            public string Uri { get; set; }
        }

        /// <summary>
        /// OData "__metadata" block holding the entity's id, URI and type name as plain strings.
        /// </summary>
        public class Metadata
        {
            [JsonProperty("id")] 
            public string Id { get; set; }

            [JsonProperty("uri")] 
            public string Uri { get; set; }

            [JsonProperty("type")] 
            public string Type { get; set; }
        }

        public class Owner
        {
            [JsonProperty("__deferred")] 
            public OneDriveGroupCollection.Deferred Deferred { get; set; }
        }

        /// <summary>
        /// One group entry from the "results" array.
        /// </summary>
        public class Result
        {
            [JsonProperty("__metadata")] 
            public OneDriveGroupCollection.Metadata Metadata { get; set; }

            [JsonProperty("Owner")] 
            public OneDriveGroupCollection.Owner Owner { get; set; }

            [JsonProperty("Users")] 
            public OneDriveGroupCollection.Users Users { get; set; }
            
            /// <summary>
            /// Has no JsonProperty attribute, so Newtonsoft binds it by its property name; it stays
            /// null if the payload has no such key.
            /// </summary>
            public List<int> Members { get; set; }

            [JsonProperty("Id")] 
            public int Id { get; set; }

            [JsonProperty("IsHiddenInUI")] 
            public bool IsHiddenInUI { get; set; }

            [JsonProperty("LoginName")] 
            public string LoginName { get; set; }

            [JsonProperty("Title")] 
            public string Title { get; set; }

            /// <summary>
            /// Kept as the raw integer from the payload, with no enum mapping.
            /// </summary>
            [JsonProperty("PrincipalType")] 
            public int PrincipalType { get; set; }

            [JsonProperty("AllowMembersEditMembership")]
            public bool AllowMembersEditMembership { get; set; }

            [JsonProperty("AllowRequestToJoinLeave")]
            public bool AllowRequestToJoinLeave { get; set; }

            [JsonProperty("AutoAcceptRequestToJoinLeave")]
            public bool AutoAcceptRequestToJoinLeave { get; set; }

            [JsonProperty("Description")] 
            public string Description { get; set; }

            [JsonProperty("OnlyAllowMembersViewMembership")]
            public bool OnlyAllowMembersViewMembership { get; set; }

            [JsonProperty("OwnerTitle")] 
            public string OwnerTitle { get; set; }

            /// <summary>
            /// Typed as object, so any JSON value deserializes without a fixed contract; callers
            /// must inspect its runtime type.
            /// </summary>
            [JsonProperty("RequestToJoinLeaveEmailSetting")]
            public object RequestToJoinLeaveEmailSetting { get; set; }
        }

        public class Users
        {
            [JsonProperty("__deferred")] 
            public OneDriveGroupCollection.Deferred2 Deferred { get; set; }
        }
    }
}
