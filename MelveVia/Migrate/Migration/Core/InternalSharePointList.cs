/*
 * Holds the description of one SharePoint list as get/set properties over private fields, with no
 * validation or logic of its own. No field has an initializer, so strings and both lists start
 * null, DateTime members start at DateTime.MinValue, Id at Guid.Empty, and numbers and flags at
 * zero and false. Id is a Guid while SourceListId, RootFolderUniqueId, SiteId and WebId are
 * strings, and this class does no conversion between the two forms.
 */
namespace MelveVia.Migrate.Migration.Core
{
   using System;
   using System.Collections.Generic;

   public class InternalSharePointList
   {
      private string _serverRelativeUrl;
      /// <summary>
      /// Relative URL of the list to be migrated. e.g. /DocLibraryOne
      /// </summary>
      public string ServerRelativeUrl
      {
         get { return _serverRelativeUrl; }
         set { _serverRelativeUrl = value; }
      }
      private Guid _id;
      public Guid Id
      {
         get { return _id; }
         set { _id = value; }
      }

      private string _title;
      public string Title
      {
         get { return _title; }
         set { _title = value; }
      }

      private string _baseType;
      public string BaseType
      {
         get { return _baseType; }
         set { _baseType = value; }
      }

      private bool _hidden;
      public bool Hidden
      {
         get { return _hidden; }
         set { _hidden = value; }
      }

      /// <summary>
      /// Stored as given; nothing in this class keeps it in step with any list of items.
      /// </summary>
      private int _itemCount;
      public int ItemCount
      {
         get { return _itemCount; }
         set { _itemCount = value; }
      }

      private string _hash;
      public string Hash
      {
         get { return _hash; }
         set { _hash = value; }
      }

      /// <summary>
      /// Created and Modified are set independently, so nothing here stops Modified from holding an
      /// earlier time than Created.
      /// </summary>
      private DateTime _created;
      public DateTime Created
      {
         get { return _created; }
         set { _created = value; }
      }

      private DateTime _modified;
      public DateTime Modified
      {
         get { return _modified; }
         set { _modified = value; }
      }

      /// <summary>
      /// Null until assigned, so callers must create the list before adding role assignments to it.
      /// </summary>
      private List<SharePointRoleAssignment> _sharePointRoleAssignment;
      public List<SharePointRoleAssignment> SharePointRoleAssignment
      {
         get { return _sharePointRoleAssignment; }
         set { _sharePointRoleAssignment = value; }
      }

      private int _baseTemplate;
      public int BaseTemplate
      {
         get { return _baseTemplate; }
         set { _baseTemplate = value; }
      }

      private bool _enableVersioning;
      public bool EnableVersioning
      {
         get { return _enableVersioning; }
         set { _enableVersioning = value; }
      }

      private string _entityTypeName;
      public string EntityTypeName
      {
         get { return _entityTypeName; }
         set { _entityTypeName = value; }
      }

      /// <summary>
      /// Also null until assigned; entries are plain strings and are not checked against SchemaXml.
      /// </summary>
      private List<string> _fields;
      public List<string> Fields
      {
         get { return _fields; }
         set { _fields = value; }
      }

      /// <summary>
      /// Kept as a string apart from the Guid Id, so whatever format the caller supplies is stored
      /// unchanged.
      /// </summary>
      private string _sourceListId;
      public string SourceListId
      {
         get { return _sourceListId; }
         set { _sourceListId = value; }
      }

      private bool _isCatalog;
      public bool IsCatalog
      {
         get { return _isCatalog; }
         set { _isCatalog = value; }
      }

      private string _rootFolderUniqueId;
      public string RootFolderUniqueId
      {
         get { return _rootFolderUniqueId; }
         set { _rootFolderUniqueId = value; }
      }

      /// <summary>
      /// Raw text only; this class neither parses nor validates it.
      /// </summary>
      private string _schemaXml;
      public string SchemaXml
      {
         get { return _schemaXml; }
         set { _schemaXml = value; }
      }

		/// <summary>
		/// Source SharePoint server site ID
		/// </summary>
		private string _siteId;
		public string SiteId
		{
			get { return _siteId; }
			set { _siteId = value; }
		}

		/// <summary>
		/// Source SharePoint server web ID
		/// </summary>
		private string _webId;
		public string WebId
		{
			get { return _webId; }
			set { _webId = value; }
		}
	}
}
