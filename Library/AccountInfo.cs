/*
 * Holds a Dropbox account record as Newtonsoft.Json reads it. Each property is bound to the
 * snake_case key named in its JsonProperty attribute, and the nested "name" object is read into
 * AccountName. No logic runs here, so the values are whatever the JSON carries.
 */
using Newtonsoft.Json;

/// <summary>
/// Dropbox account details
/// </summary>
internal sealed class AccountInfo
{
    [JsonProperty("account_id")]
    public string AccountId { get; set; }

    /// <summary>
    /// If the JSON has no "name" key, this stays null, so callers reading name parts must check it
    /// first.
    /// </summary>
    [JsonProperty("name")]
    public AccountName Name { get; set; }

    [JsonProperty("email")]
    public string Email { get; set; }

    [JsonProperty("email_verified")]
    public bool EmailVerified { get; set; }

    [JsonProperty("disabled")]
    public bool Disabled { get; set; }

    [JsonProperty("is_teammate")]
    public bool IsTeammate { get; set; }

    [JsonProperty("profile_photo_url")]
    public string ProfilePhotoUrl { get; set; }

    /// <summary>
    /// Name parts of the account
    /// </summary>
    public sealed class AccountName
    {
        [JsonProperty("given_name")]
        public string GivenName { get; set; }

        [JsonProperty("surname")]
        public string Surname { get; set; }

        [JsonProperty("familiar_name")]
        public string FamiliarName { get; set; }

        [JsonProperty("display_name")]
        public string DisplayName { get; set; }

        [JsonProperty("abbreviated_name")]
        public string AbbreviatedName { get; set; }
    }
}
