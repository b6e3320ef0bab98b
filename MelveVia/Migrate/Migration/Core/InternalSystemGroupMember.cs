/*
 * Describes one group member whose equality and hash depend only on MemberId, compared ignoring
 * case. GroupId, MemberType, DirectMember and MemberStatus play no part, so the same member seen
 * in two groups, or with IDs that differ only in case, counts as one entry in sets and
 * dictionaries.
 */
using System;

namespace MelveVia.Migrate.Migration.Core
{
	public class InternalSystemGroupMember : IEquatable<InternalSystemGroupMember>
	{
		private string _groupId;
		public string GroupId
		{
			get { return _groupId; }
			set { _groupId = value; }
		}

		private string _memberId;
		public string MemberId
		{
			get { return _memberId; }
			set { _memberId = value; }
		}

		private string _memberType;
		public string MemberType
		{
			get { return _memberType; }
			set { _memberType = value; }
		}

		private bool _directMember;
		public bool DirectMember
		{
			get { return _directMember; }
			set { _directMember = value; }
		}

		private string _memberStatus;
		public string MemberStatus
		{
			get { return _memberStatus; }
			set { _memberStatus = value; }
		}

		public InternalSystemGroupMember()
		{
		}

		#region IEquatable implementation
		public override bool Equals(object obj)
		{
			InternalSystemGroupMember member = obj as InternalSystemGroupMember;
			// A null or non-member object gives false before the typed Equals is reached.
			return member != null && Equals(member);
		}

		public bool Equals(InternalSystemGroupMember member)
		{
			// Either MemberId being null gives false, so members without an ID never match;
			// otherwise "ABC" and "abc" are equal.
			if (MemberId == null || member.MemberId == null)
			{
				return false;
			}
			return member.MemberId.Equals(MemberId, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Hash follows the MemberId equality; members without an ID fall back to a reference-based hash.
		/// </summary>
		public override int GetHashCode()
		{
			if (MemberId == null)
			{
				return base.GetHashCode();
			}
			return StringComparer.InvariantCultureIgnoreCase.GetHashCode(MemberId);
		}
		#endregion

		public override string ToString()
		{
			return String.Format("MemberId: {0}, MemberType: {1}", MemberId, MemberType);
		}
	}
}
