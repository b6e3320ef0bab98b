namespace MelveVia.Migrate.Migration.Core
{
   using System;

   /// <summary>
   /// Record of a file shared with a user, stored on its own so it can be written to the database.
   /// </summary>
   public class InternalSharingLinkNotification
   {
      /// <summary>
      /// Each instance gets a fresh GUID so two notifications for the same file never collide on
      /// storage.
      /// </summary>
      public InternalSharingLinkNotification()
      {
         // Give it a new ID for db storage purposes
         Id = Guid.NewGuid().ToString();
      }

      /// <summary>
      /// Internal ID.
      /// </summary>
      private string _id;
      public string Id
      {
         get { return _id; }
         set { _id = value; }
      }

      /// <summary>
      /// Who was the user who shared the document with the user.
      /// </summary>
      private string _sharingUserEmail;
      public string SharingUserEmail
      {
         get { return _sharingUserEmail; }
         set { _sharingUserEmail = value; }
      }

      /// <summary>
      /// URL to the file that was shared
      /// </summary>
      private string _fileUrl;
      public string FileUrl
      {
         get { return _fileUrl; }
         set { _fileUrl = value; }
      }

      /// <summary>
      /// Title of the item.
      /// </summary>
      private string _fileTitle;
      public string FileTitle
      {
         get { return _fileTitle; }
         set { _fileTitle = value; }
      }
   }
}
