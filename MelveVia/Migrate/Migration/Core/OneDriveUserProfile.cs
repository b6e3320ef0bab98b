/*
 * Mirrors the JSON of a user profile payload so Newtonsoft can bind it. The outer class only
 * scopes the nested types: deserialise into Data, whose d key holds the profile as D. The layout
 * follows verbose OData JSON, where an entity carries a __metadata object and a collection wraps
 * its items in results. Each people list and the property list are nested types that pair such
 * metadata with their result list.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core
{
    public class OneDriveUserProfile
    {
        /// <summary>
        /// Every property here has an explicit JsonProperty name, so renaming a C# property leaves
        /// binding unchanged; Metadata needs the attribute anyway because its JSON key is
        /// __metadata.
        /// </summary>
        public class D
        {
            private string _accountName;
            private DirectReports _directReports;
            private string _displayName;
            private string _email;
            private ExtendedManagers _extendedManagers;
            private ExtendedReports _extendedReports;
            /// <summary>
            /// A missing IsFollowed key leaves false, the default for bool.
            /// </summary>
            private bool _isFollowed;
            /// <summary>
            /// LatestPost, PictureUrl and Title are typed object, so any JSON value, null included,
            /// binds without a type error, and callers must check what they got.
            /// </summary>
            private object _latestPost;
            private Metadata _metadata;
            private Peers _peers;
            private string _personalUrl;
            private object _pictureUrl;
            private object _title;
            private UserProfileProperties _userProfileProperties;
            private string _userUrl;

            [JsonProperty("__metadata")]
            public Metadata Metadata { get => _metadata; set => _metadata = value; }

            [JsonProperty("AccountName")]
            public string AccountName { get => _accountName; set => _accountName = value; }

            [JsonProperty("DirectReports")]
            public DirectReports DirectReports { get => _directReports; set => _directReports = value; }

            [JsonProperty("DisplayName")]
            public string DisplayName { get => _displayName; set => _displayName = value; }

            [JsonProperty("Email")]
            public string Email { get => _email; set => _email = value; }

            [JsonProperty("ExtendedManagers")]
            public ExtendedManagers ExtendedManagers { get => _extendedManagers; set => _extendedManagers = value; }

            [JsonProperty("ExtendedReports")]
            public ExtendedReports ExtendedReports { get => _extendedReports; set => _extendedReports = value; }

            [JsonProperty("IsFollowed")]
            public bool IsFollowed { get => _isFollowed; set => _isFollowed = value; }

            [JsonProperty("LatestPost")]
            public object LatestPost { get => _latestPost; set => _latestPost = value; }

            [JsonProperty("Peers")]
            public Peers Peers { get => _peers; set => _peers = value; }

            [JsonProperty("PersonalUrl")]
            public string PersonalUrl { get => _personalUrl; set => _personalUrl = value; }

            [JsonProperty("PictureUrl")]
            public object PictureUrl { get => _pictureUrl; set => _pictureUrl = value; }

            [JsonProperty("Title")]
            public object Title { get => _title; set => _title = value; }

            [JsonProperty("UserProfileProperties")]
            public UserProfileProperties UserProfileProperties { get => _userProfileProperties; set => _userProfileProperties = value; }

            [JsonProperty("UserUrl")]
            public string UserUrl { get => _userUrl; set => _userUrl = value; }
        }

        /// <summary>
        /// Root of the payload; D stays null when the JSON has no d key, so read it behind a null
        /// check.
        /// </summary>
        public class Data
        {
            private D _d;

            [JsonProperty("d")]
            public D D { get => _d; set => _d = value; }
        }

        /// <summary>
        /// Like ExtendedManagers and Peers, keeps its items as object, so each element can be any
        /// JSON value.
        /// </summary>
        public class DirectReports
        {
            private Metadata2 _metadata;
            private IList<object> _results;

            [JsonProperty("__metadata")]
            public Metadata2 Metadata { get => _metadata; set => _metadata = value; }

            [JsonProperty("results")]
            public IList<object> Results { get => _results; set => _results = value; }
        }

        public class ExtendedManagers
        {
            private Metadata3 _metadata;
            private IList<object> _results;

            [JsonProperty("__metadata")]
            public Metadata3 Metadata { get => _metadata; set => _metadata = value; }

            [JsonProperty("results")]
            public IList<object> Results { get => _results; set => _results = value; }
        }

        /// <summary>
        /// Unlike the other people lists, binds results as strings; Newtonsoft turns a primitive
        /// element into text but fails on an object element.
        /// </summary>
        public class ExtendedReports
        {
            private Metadata4 _metadata;
            private IList<string> _results;

            [JsonProperty("__metadata")]
            public Metadata4 Metadata { get => _metadata; set => _metadata = value; }

            [JsonProperty("results")]
            public IList<string> Results { get => _results; set => _results = value; }
        }

        /// <summary>
        /// Only the profile's own metadata has id and uri; the numbered Metadata2 to Metadata6
        /// types carry type alone.
        /// </summary>
        public class Metadata
        {
            private string _id;
            private string _type;
            private string _uri;

            [JsonProperty("id")]
            public string Id { get => _id; set => _id = value; }

            [JsonProperty("uri")]
            public string Uri { get => _uri; set => _uri = value; }

            [JsonProperty("type")]
            public string Type { get => _type; set => _type = value; }
        }

        /// <summary>
        /// Metadata2 to Metadata6 share one type field but are separate classes, one per owning
        /// type, so a change to one leaves the others alone.
        /// </summary>
        public class Metadata2
        {
            private string _type;

            [JsonProperty("type")]
            public string Type { get => _type; set => _type = value; }
        }

        public class Metadata3
        {
            private string _type;

            [JsonProperty("type")]
            public string Type { get => _type; set => _type = value; }
        }

        public class Metadata4
        {
            private string _type;

            [JsonProperty("type")]
            public string Type { get => _type; set => _type = value; }
        }

        public class Metadata5
        {
            private string _type;

            [JsonProperty("type")]
            public string Type { get => _type; set => _type = value; }
        }

        public class Metadata6
        {
            private string _type;

            [JsonProperty("type")]
            public string Type { get => _type; set => _type = value; }
        }

        public class Peers
        {
            private Metadata5 _metadata;
            private IList<object> _results;

            [JsonProperty("__metadata")]
            public Metadata5 Metadata { get => _metadata; set => _metadata = value; }

            [JsonProperty("results")]
            public IList<object> Results { get => _results; set => _results = value; }
        }

        /// <summary>
        /// One profile property as a key, a value and a value type name; Value is bound as a
        /// string, so numeric or boolean properties must be parsed by the reader using ValueType.
        /// </summary>
        public class Result
        {
            private string _key;
            private Metadata6 _metadata;
            private string _value;
            private string _valueType;

            [JsonProperty("__metadata")]
            public Metadata6 Metadata { get => _metadata; set => _metadata = value; }

            [JsonProperty("Key")]
            public string Key { get => _key; set => _key = value; }

            [JsonProperty("Value")]
            public string Value { get => _value; set => _value = value; }

            [JsonProperty("ValueType")]
            public string ValueType { get => _valueType; set => _valueType = value; }
        }

        /// <summary>
        /// Holds the property list without its own metadata; finding a property means scanning
        /// Results for a matching Key, and nothing here stops two entries from sharing a key.
        /// </summary>
        public class UserProfileProperties
        {
            private IList<Result> _results;

            [JsonProperty("results")]
            public IList<Result> Results { get => _results; set => _results = value; }
        }
    }
}
