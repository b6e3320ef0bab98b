/*
 * Declares the contract for account checks before migration. It reports whether export, import and
 * resource-creation capabilities exist, checks or creates users and resources, records check
 * states into statistics, and prepares IMAP for an export name.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google;

namespace MelveVia.Migrate.Migration.MigrationProcess.CheckItemState
{
    public interface IItemStateCheckService
    {
        bool HasExporter { get; }
        bool HasImporter { get; }
        bool HasResourceCreator { get; }

        void CheckCommonUserCheckStates(Core.IItemStatistics statistics, string userEmail, UserCheckState userState);
        /// <summary>
        /// Service problems come back in two out lists, errors and exceptions, beside the bool
        /// result; any implementation must assign both lists before a normal return.
        /// </summary>
        bool CheckServices(UserConfiguration user, out List<string> serviceErrors, out List<string> serviceExceptions);
        void CreateResource(string importName, string givenName, string familyName, string password);
        void CreateUser(string userEmail, string givenName, string familyName, string password);
        void EnsureIMAP(string exportName);
        bool ResourceExists(string importName);
        UserCheckState UserExists(string userEmail);
    }
}
