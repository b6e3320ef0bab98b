/*
 * JSON shapes for creating a share link, serialized with Newtonsoft.Json under camelCase keys: an
 * envelope holds the request under "request", and the request holds its settings object. A
 * separate info shape carries a link kind and share id. An array helper treats null as an error
 * and empty as false.
 */
using Newtonsoft.Json;
using System;

internal sealed class ShareLinkModels
{
    public sealed class ShareLinkEnvelope
    {
        [JsonProperty("request")]
        public ShareLinkRequest Request { get; set; }
    }

    public sealed class ShareLinkRequest
    {
        [JsonProperty("createLink")]
        public bool CreateLink { get; set; }

        [JsonProperty("peoplePickerInput")]
        public string? PeoplePickerInput { get; set; }

        [JsonProperty("settings")]
        public ShareLinkSettings Settings { get; set; }
    }

    public sealed class ShareLinkSettings
    {
        [JsonProperty("allowAnonymousAccess")]
        public bool AllowAnonymousAccess { get; set; }

        [JsonProperty("expiration")]
        public DateTime? Expiration { get; set; }

        /// <summary>
        /// LinkKind and Role are plain integers, so what each value means depends on the caller and
        /// the receiving service agreeing on it.
        /// </summary>
        [JsonProperty("linkKind")]
        public int LinkKind { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("role")]
        public int Role { get; set; }

        [JsonProperty("restrictShareMembership")]
        public bool RestrictShareMembership { get; set; }

        [JsonProperty("updatePassword")]
        public bool UpdatePassword { get; set; }
    }

    /// <summary>
    /// Reuses the same "linkKind" JSON key as the settings shape, paired with a Guid share id.
    /// </summary>
    public sealed class ShareLinkInfo
    {
        [JsonProperty("linkKind")]
        public int LinkKind { get; set; }

        [JsonProperty("shareId")]
        public Guid ShareId { get; set; }
    }
}

internal static class ArrayExtensions
{
    /// <summary>
    /// Called as a static method, not as an extension. Null throws ArgumentNullException instead of
    /// returning false, an empty array returns false, and a one-element array returns true.
    /// </summary>
    internal static bool IsNotEmpty<T>(T[] value)
    {
        if (value == null)
        {
            throw new ArgumentNullException();
        }
        return value.Length != 0;
    }
}
