namespace MelveVia.Migrate.Migration.Core
{
   using MelveVia.Migrate.Common;

   using System.Collections.Generic;

   /// <summary>
   /// Internal class to store who belongs to a Google Drive Team Drive (derivative of a Google Group)
   /// </summary>
   public class InternalTeamDriveMembers : InternalBase
   {
      public InternalTeamDriveMembers(Configuration configuration, string userId)
         : base(configuration, userId)
      { }

      public class Member
      {
         /// <summary>
         /// Member email address
         /// </summary>
         private string _user;
         public string User
         {
            get { return _user; }
            set { _user = value; }
         }

         /// <summary>
         /// Access level
         /// </summary>
         private string _role;
         public string Role
         {
            get { return _role; }
            set { _role = value; }
         }

         /// <summary>
         /// User or Group
         /// </summary>
         private string _scope;
         public string Scope
         {
            get { return _scope; }
            set { _scope = value; }
         }

         /// <summary>
         /// User or Group ID
         /// </summary>
         private string _id;
         public string Id
         {
            get { return _id; }
            set { _id = value; }
         }
      }

      /// <summary>
      /// Contains all known user accesses for this Team Drive, including direct members,
      /// and indirect members that were acquired via groups.
      /// </summary>
      private List<Member> _members = new List<Member>();
      [LongText(true)]
      public List<InternalTeamDriveMembers.Member> Members
      {
         get { return _members; }
         set { _members = value; }
      }

      /// <summary>
      /// Adds a new member to the team drive membership list
      /// </summary>
      /// <param name="user"></param>
      /// <param name="role"></param>
      /// <param name="scope"></param>
      public void AddMember(string user, string role, string scope, string id)
      {
         // Duplicates are not checked; adding the same user twice stores two entries.
         InternalTeamDriveMembers.Member m = new InternalTeamDriveMembers.Member();
         m.User = user;
         m.Role = role;
         m.Scope = scope;
         m.Id = id;
         Members.Add(m);
      }

      /// <summary>
      /// Override save to not specify if this is an update...
      /// </summary>
      /// <returns></returns>
      public override bool Save()
      {
         return base.Save(false);
      }
   }
}
