/*
 * Newtonsoft.Json classes for a verbose OData response describing one group rather than a list.
 * Unlike the collection form, Data's "d" key holds the group's properties directly, with no
 * "results" array and no "__next" paging link. Owner and Users are again "__deferred" wrappers
 * holding only a URI to request separately. This type has no Members property.
 */
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core
{
    public class OneDriveGroupResource
    {
        /// <summary>
        /// The group itself; its fields match the collection's Result except that Members is
        /// absent.
        /// </summary>
        public class D
        {
            [JsonProperty("__metadata")] 
            public OneDriveGroupResource.Metadata Metadata { get; set; }

            [JsonProperty("Owner")] 
            public OneDriveGroupResource.Owner Owner { get; set; }

            [JsonProperty("Users")] 
            public OneDriveGroupResource.Users Users { get; set; }

            /// <summary>
            /// Integer id. The separate string Id inside Metadata comes from "__metadata" and is a
            /// different value.
            /// </summary>
            [JsonProperty("Id")] 
            public int Id { get; set; }

            [JsonProperty("IsHiddenInUI")] 
            public bool IsHiddenInUI { get; set; }

            [JsonProperty("LoginName")] 
            public string LoginName { get; set; }

            [JsonProperty("Title")] 
            public string Title { get; set; }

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
            /// Declared as object, so any JSON value is accepted; consumers must check what type it
            /// is at runtime.
            /// </summary>
            [JsonProperty("RequestToJoinLeaveEmailSetting")]
            public object RequestToJoinLeaveEmailSetting { get; set; }
        }

        public class Data
        {
            [JsonProperty("d")] 
            public OneDriveGroupResource.D D { get; set; }
        }

        public class Deferred
        {
            [JsonProperty("uri")] 
            public string Uri { get; set; }
        }

        /// <summary>
        /// Same shape as Deferred. Users refers to this class and Owner refers to Deferred.
        /// </summary>
        public class Deferred2
        {
            [JsonProperty("uri")] 
            public string Uri { get; set; }
        }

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
            public OneDriveGroupResource.Deferred Deferred { get; set; }
        }

        public class Users
        {
            [JsonProperty("__deferred")] 
            public OneDriveGroupResource.Deferred2 Deferred { get; set; }
        }
    }
}
