/*
 * Plain data holder for one uploaded document: its name, URI and ids, plus flags for an existing
 * file and an exception.
 */
namespace MelveVia.Migrate.Migration.Core
{
  public class UploadedDocument
  {
    public string FileName
    {
      set;
      get;
    }

    public string DocumentUri
    {
      set;
      get;
    }

    public string Id
    {
      set;
      get;
    }

    public bool IsExist
    {
      set;
      get;
    }

    public bool HasException
    {
      set;
      get;
    }

    public string ExistingFileId
    {
      get;
      set;
    }
  }

}
