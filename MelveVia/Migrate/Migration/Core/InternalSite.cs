namespace MelveVia.Migrate.Migration.Core
{
   using MelveVia.Migrate.Common;

   using System;
   using System.Collections.Generic;

   /// <summary>
   /// Internal representation of a SharePoint site, or a top-level site in Google Sites.
   /// If a SharePoint server hosted site is migrated, then it will be migrated under the
   /// corresponding SharePoint web application.
   /// This is only to be used for Google Sites created top-level sites.
   /// </summary>
   public class InternalSite : InternalBase, IContainsAcls
   {
      /// <summary>
      /// Site title.
      /// </summary>
      private string _title = string.Empty;
      public string Title
      {
         get { return _title; }
         set { _title = value; }
      }

      /// <summary>
      /// Site summary.
      /// </summary>
      private string _summary = string.Empty;
      public string Summary
      {
         get { return _summary; }
         set { _summary = value; }
      }

      /// <summary>
      /// URI of the site.
      /// </summary>
      private string _uri = string.Empty;
      public string Uri
      {
         get { return _uri; }
         set { _uri = value; }
      }

      /// <summary>
      /// URI to fetch the ACLs for this source, if the source supports ACLs.
      /// </summary>
      private string _aclUri = string.Empty;
      /// <summary>
      /// Empty when the source has no ACL support; AclList is then left as its empty default.
      /// </summary>
      public string AclUri
      {
         get { return _aclUri; }
         set { _aclUri = value; }
      }

      /// <summary>
      /// List of ACLs.
      /// </summary>
      private List<AclItem> _aclList = new List<AclItem>();
      public List<AclItem> AclList
      {
         get { return _aclList; }
         set { _aclList = value; }
      }

      /// <summary>
      /// List of categories this item has been placed in.
      /// </summary>
      private List<string> _categories = new List<string>();
      public List<string> Categories
      {
         get { return _categories; }
         set { _categories = value; }
      }

      #region Constructors

      /// <summary>
      /// Initializes a new instance of the <see cref="InternalSite"/> class.
      /// </summary>
      public InternalSite(Configuration configuration, string userId)
          : base(configuration, userId, null)
      {

      }

      /// <summary>
      /// Builds a site with no user ID, for sites not owned by a single user.
      /// </summary>
      public InternalSite(Configuration configuration)
         : base(configuration, null, null)
      {

      }
      #endregion
   }
}
