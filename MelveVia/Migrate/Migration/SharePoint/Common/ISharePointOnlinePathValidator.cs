/*
 * Contract for checking SharePoint Online item names, folder paths and file names, with a reset
 * and a way to record an existing destination path.
 */
namespace MelveVia.Migrate.Migration.SharePoint.Common;

public interface ISharePointOnlinePathValidator
{
    string ValidateItem(string item);
    
    string ValidPath(string path);

    string ValidFile(string fileName, string path);

    void Clear();

    void PathExistsInDestination(string existingDestinationPath);
}
