/*
 * Maps a JSON group payload for Newtonsoft.Json. Data is the root object, and its "d" member holds
 * a D. D carries the group's scalar settings plus three nested objects: Metadata, Owner and Users.
 * Owner and Users each wrap a single uri string under "__deferred" rather than embedding the
 * linked records. Every property is a plain get/set over a private field with no validation, so
 * values are stored as read. JSON members absent from the payload keep the field defaults of null,
 * 0 or false.
 */
namespace MelveVia.Migrate.Migration.Microsoft.Models.SharePoint
{
    #region classes

    /// <summary>
    /// Declares no properties of its own, so deserializing straight into this outer class would
    /// bind nothing; Data is the type whose "d" property matches the payload's top-level member.
    /// </summary>
    public class OneDriveGroupResource
    {
        /// <summary>
        /// Each JsonProperty string fixes the JSON member name, so renaming a C# property leaves
        /// the wire format unchanged, while editing the attribute string changes which member is
        /// read and written.
        /// </summary>
        public class D
        {
            private Metadata metadata;
            private Owner owner;
            private Users users;
            private int id;
            private bool isHiddenInUI;
            private string loginName;
            private string title;
            private int principalType;
            private bool allowMembersEditMembership;
            private bool allowRequestToJoinLeave;
            private bool autoAcceptRequestToJoinLeave;
            private string description;
            private bool onlyAllowMembersViewMembership;
            private string ownerTitle;
            private object requestToJoinLeaveEmailSetting;

            /// <summary>
            /// Bound from "__metadata"; stays null when the payload has no such member, so code
            /// reading Metadata.Uri or Metadata.Type must check for null first.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute("__metadata")]
            public Metadata Metadata
            {
                get
                {
                    return metadata;
                }
                set
                {
                    metadata = value;
                }
            }

            /// <summary>
            /// Holds only the "__deferred" uri, so none of the owner's own fields are present in
            /// this object after deserialization.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute("Owner")]
            public Owner Owner
            {
                get
                {
                    return owner;
                }
                set
                {
                    owner = value;
                }
            }

            /// <summary>
            /// Like Owner, this carries a single uri and not a list of users; member data is not
            /// available from this property.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute("Users")]
            public Users Users
            {
                get
                {
                    return users;
                }
                set
                {
                    users = value;
                }
            }

            /// <summary>
            /// Declared int, so a missing member leaves 0, but an explicit JSON null makes
            /// Newtonsoft.Json throw while converting instead of storing 0.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute("Id")]
            public int Id
            {
                get
                {
                    return id;
                }
                set
                {
                    id = value;
                }
            }

            /// <summary>
            /// Non-nullable bool, so a JSON null here also throws during conversion, while an
            /// absent member reads as false.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute("IsHiddenInUI")]
            public bool IsHiddenInUI
            {
                get
                {
                    return isHiddenInUI;
                }
                set
                {
                    isHiddenInUI = value;
                }
            }

            [Newtonsoft.Json.JsonPropertyAttribute("LoginName")]
            public string LoginName
            {
                get
                {
                    return loginName;
                }
                set
                {
                    loginName = value;
                }
            }

            [Newtonsoft.Json.JsonPropertyAttribute("Title")]
            public string Title
            {
                get
                {
                    return title;
                }
                set
                {
                    title = value;
                }
            }

            /// <summary>
            /// Stored as the raw integer with no enum mapping, so any number in the payload is kept
            /// as is and must be interpreted by the reader.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute("PrincipalType")]
            public int PrincipalType
            {
                get
                {
                    return principalType;
                }
                set
                {
                    principalType = value;
                }
            }

            [Newtonsoft.Json.JsonPropertyAttribute("AllowMembersEditMembership")]
            public bool AllowMembersEditMembership
            {
                get
                {
                    return allowMembersEditMembership;
                }
                set
                {
                    allowMembersEditMembership = value;
                }
            }

            [Newtonsoft.Json.JsonPropertyAttribute("AllowRequestToJoinLeave")]
            public bool AllowRequestToJoinLeave
            {
                get
                {
                    return allowRequestToJoinLeave;
                }
                set
                {
                    allowRequestToJoinLeave = value;
                }
            }

            /// <summary>
            /// A missing member gives false, which cannot be told apart from an explicit false in
            /// the payload; the same holds for every bool in this class.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute("AutoAcceptRequestToJoinLeave")]
            public bool AutoAcceptRequestToJoinLeave
            {
                get
                {
                    return autoAcceptRequestToJoinLeave;
                }
                set
                {
                    autoAcceptRequestToJoinLeave = value;
                }
            }

            [Newtonsoft.Json.JsonPropertyAttribute("Description")]
            public string Description
            {
                get
                {
                    return description;
                }
                set
                {
                    description = value;
                }
            }

            [Newtonsoft.Json.JsonPropertyAttribute("OnlyAllowMembersViewMembership")]
            public bool OnlyAllowMembersViewMembership
            {
                get
                {
                    return onlyAllowMembersViewMembership;
                }
                set
                {
                    onlyAllowMembersViewMembership = value;
                }
            }

            [Newtonsoft.Json.JsonPropertyAttribute("OwnerTitle")]
            public string OwnerTitle
            {
                get
                {
                    return ownerTitle;
                }
                set
                {
                    ownerTitle = value;
                }
            }

            /// <summary>
            /// Typed object, so Newtonsoft.Json stores a JSON primitive as its CLR value (integers
            /// as long, decimals as double) and an object or array as a JObject or JArray; check
            /// the runtime type before casting.
            /// </summary>
            [Newtonsoft.Json.JsonPropertyAttribute("RequestToJoinLeaveEmailSetting")]
            public object RequestToJoinLeaveEmailSetting
            {
                get
                {
                    return requestToJoinLeaveEmailSetting;
                }
                set
                {
                    requestToJoinLeaveEmailSetting = value;
                }
            }
        }

        /// <summary>
        /// Root of the payload: a response with no "d" member yields a Data whose D is null, so
        /// every access through D needs a null check.
        /// </summary>
        public class Data
        {
            private D d;

            [Newtonsoft.Json.JsonPropertyAttribute("d")]
            public D D
            {
                get
                {
                    return d;
                }
                set
                {
                    d = value;
                }
            }
        }

        /// <summary>
        /// Deferred and Deferred2 have the same single "uri" shape; Owner uses Deferred and Users
        /// uses Deferred2, so changing one leaves the other unaffected.
        /// </summary>
        public class Deferred
        {
            private string uri;

            [Newtonsoft.Json.JsonPropertyAttribute("uri")]
            public string Uri
            {
                get
                {
                    return uri;
                }
                set
                {
                    uri = value;
                }
            }
        }

        public class Deferred2
        {
            private string uri;

            [Newtonsoft.Json.JsonPropertyAttribute("uri")]
            public string Uri
            {
                get
                {
                    return uri;
                }
                set
                {
                    uri = value;
                }
            }
        }

        /// <summary>
        /// The id, uri and type strings are kept exactly as received; nothing here parses or checks
        /// them.
        /// </summary>
        public class Metadata
        {
            private string id;
            private string uri;
            private string type;

            [Newtonsoft.Json.JsonPropertyAttribute("id")]
            public string Id
            {
                get
                {
                    return id;
                }
                set
                {
                    id = value;
                }
            }

            [Newtonsoft.Json.JsonPropertyAttribute("uri")]
            public string Uri
            {
                get
                {
                    return uri;
                }
                set
                {
                    uri = value;
                }
            }

            [Newtonsoft.Json.JsonPropertyAttribute("type")]
            public string Type
            {
                get
                {
                    return type;
                }
                set
                {
                    type = value;
                }
            }
        }

        /// <summary>
        /// The backing field is declared after the property, which makes no difference to binding,
        /// since only the public property carries the JsonProperty attribute.
        /// </summary>
        public class Owner
        {
            [Newtonsoft.Json.JsonPropertyAttribute("__deferred")]
            public Deferred Deferred
            {
                get
                {
                    return deferred;
                }
                set
                {
                    deferred = value;
                }
            }

            private Deferred deferred;
        }

        /// <summary>
        /// Mirrors Owner but holds a Deferred2; an absent "__deferred" member leaves Deferred null.
        /// </summary>
        public class Users
        {
            [Newtonsoft.Json.JsonPropertyAttribute("__deferred")]
            public Deferred2 Deferred
            {
                get
                {
                    return deferred;
                }
                set
                {
                    deferred = value;
                }
            }
            private Deferred2 deferred;
        }

        #endregion
    }
}
