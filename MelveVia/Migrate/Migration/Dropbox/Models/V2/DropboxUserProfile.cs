/*
 * Plain Newtonsoft.Json data classes for one team member: a top-level tag, a Profile and a Role,
 * with Profile nesting Name, Status and MembershipType. Each JsonProperty attribute maps a
 * snake_case or '.tag' JSON key onto a C# property, so a property can be renamed freely, but
 * changing an attribute string stops that key from being read. The classes hold no logic and check
 * nothing. Any key missing from the JSON leaves its field at the default: null for references and
 * false for EmailVerified.
 */
namespace MelveVia.Migrate.Migration.Dropbox.Models.V2;

/// <summary>
/// Holds the member's top-level '.tag' value next to the profile and role objects. UserProfile and
/// UserRole stay null when their keys are missing.
/// </summary>
public class DropboxUserProfile
{
	private string tag;
	private DropboxUserProfile.Profile userProfile;
	private DropboxUserProfile.Role userRole;

	[Newtonsoft.Json.JsonPropertyAttribute(".tag")]
	public string Tag
	{
		get
		{
			return this.tag;
		}
		set
		{
			this.tag = value;
		}
	}

	[Newtonsoft.Json.JsonPropertyAttribute("profile")]
	public DropboxUserProfile.Profile UserProfile
	{
		get
		{
			return this.userProfile;
		}
		set
		{
			this.userProfile = value;
		}
	}

	[Newtonsoft.Json.JsonPropertyAttribute("role")]
	public DropboxUserProfile.Role UserRole
	{
		get
		{
			return this.userRole;
		}
		set
		{
			this.userRole = value;
		}
	}

	/// <summary>
	/// Status, Role and MembershipType each carry only a '.tag' string, so the value is kept as raw
	/// text and no set of allowed values is enforced here.
	/// </summary>
	public class MembershipType
	{
		private string tag;

		[Newtonsoft.Json.JsonPropertyAttribute(".tag")]
		public string Tag
		{
			get
			{
				return this.tag;
			}
			set
			{
				this.tag = value;
			}
		}
	}

	/// <summary>
	/// The four name parts are independent strings, and none is derived from the others.
	/// DisplayName can therefore disagree with GivenName and Surname if the JSON does.
	/// </summary>
	public class Name
	{
		private string givenName;
		private string surname;
		private string familiarName;
		private string displayName;

		[Newtonsoft.Json.JsonPropertyAttribute("given_name")]
		public string GivenName
		{
			get
			{
				return this.givenName;
			}
			set
			{
				this.givenName = value;
			}
		}

		[Newtonsoft.Json.JsonPropertyAttribute("surname")]
		public string Surname
		{
			get
			{
				return this.surname;
			}
			set
			{
				this.surname = value;
			}
		}

		[Newtonsoft.Json.JsonPropertyAttribute("familiar_name")]
		public string FamiliarName
		{
			get
			{
				return this.familiarName;
			}
			set
			{
				this.familiarName = value;
			}
		}

		[Newtonsoft.Json.JsonPropertyAttribute("display_name")]
		public string DisplayName
		{
			get
			{
				return this.displayName;
			}
			set
			{
				this.displayName = value;
			}
		}
	}

	public class Profile
	{
		private string teamMemberId;
		private string email;
		/// <summary>
		/// Because this is a bool, a missing email_verified key reads as false rather than as
		/// unknown.
		/// </summary>
		private bool emailVerified;
		private string memberFolderId;
		private DropboxUserProfile.Status status;
		private DropboxUserProfile.Name name;
		private DropboxUserProfile.MembershipType membershipType;
		/// <summary>
		/// Group entries are kept as plain strings. The list is null, not empty, when the groups
		/// key is missing.
		/// </summary>
		private System.Collections.Generic.IList<string> groups;
		private string externalId;
		private string accountId;

		[Newtonsoft.Json.JsonPropertyAttribute("team_member_id")]
		public string TeamMemberId
		{
			get
			{
				return this.teamMemberId;
			}
			set
			{
				this.teamMemberId = value;
			}
		}

		[Newtonsoft.Json.JsonPropertyAttribute("email")]
		public string Email
		{
			get
			{
				return this.email;
			}
			set
			{
				this.email = value;
			}
		}

		[Newtonsoft.Json.JsonPropertyAttribute("email_verified")]
		public bool EmailVerified
		{
			get
			{
				return this.emailVerified;
			}
			set
			{
				this.emailVerified = value;
			}
		}

		[Newtonsoft.Json.JsonPropertyAttribute("member_folder_id")]
		public string MemberFolderId
		{
			get
			{
				return this.memberFolderId;
			}
			set
			{
				this.memberFolderId = value;
			}
		}

		[Newtonsoft.Json.JsonPropertyAttribute("status")]
		public DropboxUserProfile.Status Status
		{
			get
			{
				return this.status;
			}
			set
			{
				this.status = value;
			}
		}

		[Newtonsoft.Json.JsonPropertyAttribute("name")]
		public DropboxUserProfile.Name Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		[Newtonsoft.Json.JsonPropertyAttribute("membership_type")]
		public DropboxUserProfile.MembershipType MembershipType
		{
			get
			{
				return this.membershipType;
			}
			set
			{
				this.membershipType = value;
			}
		}

		[Newtonsoft.Json.JsonPropertyAttribute("groups")]
		public System.Collections.Generic.IList<string> Groups
		{
			get
			{
				return this.groups;
			}
			set
			{
				this.groups = value;
			}
		}

		[Newtonsoft.Json.JsonPropertyAttribute("external_id")]
		public string ExternalId
		{
			get
			{
				return this.externalId;
			}
			set
			{
				this.externalId = value;
			}
		}

		[Newtonsoft.Json.JsonPropertyAttribute("account_id")]
		public string AccountId
		{
			get
			{
				return this.accountId;
			}
			set
			{
				this.accountId = value;
			}
		}

		/// <summary>
		/// Serializes with default settings, so null fields are written as JSON nulls and nested
		/// Name, Status and MembershipType objects appear under their JSON key names.
		/// </summary>
		public override string ToString()
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject(this);
		}
	}

	public class Role
	{
		private string tag;

		[Newtonsoft.Json.JsonPropertyAttribute(".tag")]
		public string Tag
		{
			get
			{
				return this.tag;
			}
			set
			{
				this.tag = value;
			}
		}
	}

	public class Status
	{
		private string tag;

		[Newtonsoft.Json.JsonPropertyAttribute(".tag")]
		public string Tag
		{
			get
			{
				return this.tag;
			}
			set
			{
				this.tag = value;
			}
		}
	}
}
