namespace MelveVia.Migrate.Migration.Core
{
   using MelveVia.Migrate.Common;


   /// <summary>
   /// Class to represent a SharePoint import job. We cannot simply convert the <see cref="InternalImportJob"/>
   /// as it will fail to compile due to the use of the <see cref="Dts"/> enum.
   /// </summary>
   public class InternalSharePointMigrationApiImportJob : InternalBase
   {
      private string _configurationId;
      /// <summary>
      /// ID of the corresponding configuration. This can be used to lookup
      /// the configuration.
      /// </summary>
      public string ConfigurationId
      {
         get { return _configurationId; }
         set { _configurationId = value; }
      }

      /// <summary>
      /// Expected to be "URI" or "DTS" per the description below, but any string is accepted.
      /// </summary>
      private string _queueType = string.Empty;
      /// <summary>
      /// Specifies where the source data is accessible from.
      /// URI or DTS
      /// </summary>
      public string QueueType
      {
         get { return _queueType; }
         set { _queueType = value; }
      }

      private string _queueUri = string.Empty;
      /// <summary>
      /// URI to a location where the data can be downloaded
      /// from.
      /// </summary>
      public string QueueUri
      {
         get { return _queueUri; }
         set { _queueUri = value; }
      }

      /// <summary>
      /// Starts as an empty string; nothing here checks that a key was actually supplied before
      /// use.
      /// </summary>
      private string _encryptionKey = string.Empty;
      /// <summary>
      /// Encryption key to be used when editing any users. This is only to
      /// prevent someone from simply reading the data and passwords which
      /// could be used for email export.
      /// </summary>
      public string EncryptionKey
      {
         get { return _encryptionKey; }
         set { _encryptionKey = value; }
      }

      /// <summary>
      /// SharePoint site URL.
      /// </summary>
      private string _siteUrl = string.Empty;
      public string SiteUrl
      {
         get { return _siteUrl; }
         set { _siteUrl = value; }
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="InternalSharePointMigrationApiImportJob"/> class.
      /// </summary>
      public InternalSharePointMigrationApiImportJob()
      {
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="InternalSharePointMigrationApiImportJob"/> class.
      /// </summary>
      public InternalSharePointMigrationApiImportJob(Configuration configuration, string userId)
          : base(configuration, userId, null)
      {
      }
   }
}
