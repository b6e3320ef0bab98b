namespace MelveVia.Migrate.Migration.Core
{
	/// <summary>
	/// The MemberType values of an InternalSystemGroupMember; readers compare them ignoring case.
	/// </summary>
	public static class InternalSystemGroupMemberType
	{
		public const string MEMBER = "MEMBER";
		public const string OWNER = "OWNER";
	}
}
