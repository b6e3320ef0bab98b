using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core
{
	/// <summary>
	/// System group.
	/// </summary>
	public class InternalSystemGroup : IEquatable<InternalSystemGroup>
	{
		private string _id;
		public string Id
		{
			get { return _id; }
			set { _id = value; }
		}

		private string _sourceId;
		public string SourceId
		{
			get { return _sourceId; }
			set { _sourceId = value; }
		}

		private string _importId;
		/// <summary>
		/// ID of the group user in the target cross platform system.
		/// </summary>
		public string ImportId
		{
			get { return _importId; }
			set { _importId = value; }
		}

		private string _name;
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		private string _description;
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		private string _email;
		public string Email
		{
			get { return _email; }
			set { _email = value; }
		}

		/// <summary>
		/// May be null; nothing here creates the list.
		/// </summary>
		private System.Collections.Generic.IList<string> _aliases;
		public System.Collections.Generic.IList<string> Aliases
		{
			get { return _aliases; }
			set { _aliases = value; }
		}

		/// <summary>
		/// Determines the user type of the group on the source platform. If the user type is external
		/// an optimisation can be used to ignore the groups confidential visibility. This is available to all
		/// source platforms however only Google Apps currently supports the external user type.
		/// </summary>
		private UserType _exportUserType = UserType.Group;
		public UserType ExportUserType
		{
			get { return _exportUserType; }
			set { _exportUserType = value; }
		}

		/// <summary>
		/// Determines the user type of the group on the target system.
		/// </summary>
		private UserType _importUserType = UserType.Group;
		public UserType ImportUserType
		{
			get { return _importUserType; }
			set { _importUserType = value; }
		}

		private GroupPermissionLevel _emailPermission;
		public GroupPermissionLevel EmailPermission
		{
			get { return _emailPermission; }
			set { _emailPermission = value; }
		}

		/// <summary>
		/// May be null until assigned; callers must create the list before adding members.
		/// </summary>
		private List<InternalSystemGroupMember> _members;
		public List<InternalSystemGroupMember> Members
		{
			get { return _members; }
			set { _members = value; }
		}

		public InternalSystemGroup()
		{
		}

		public override string ToString()
		{
			return string.Format("Name: {0}, Id: {1}, EmailPermission: {2}", Name, Id, EmailPermission);
		}

		#region IEquatable implementation
		public override bool Equals(object obj)
		{
			InternalSystemGroup internalSystemGroup = obj as InternalSystemGroup;
			if (internalSystemGroup == null)
			{
				return false;
			}
			// Throws when either Id is null; two groups with the same Id in different case count
			// as equal.
			return internalSystemGroup.Id.Equals(Id, StringComparison.InvariantCultureIgnoreCase);
		}

		public bool Equals(InternalSystemGroup member)
		{
			// Throws when member or either Id is null, unlike the object overload, which returns
			// false for a non-group.
			return member.Id.Equals(Id, StringComparison.InvariantCultureIgnoreCase);
		}

		public override int GetHashCode()
		{
			// Hash is by Id, ignoring case, to match equality.
			return Id == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(Id);
		}
		#endregion
	}
}
