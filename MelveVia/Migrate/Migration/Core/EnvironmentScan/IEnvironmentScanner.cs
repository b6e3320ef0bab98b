/*
 * Runs an environment scan asynchronously from options, with a separate CleanUp method.
 */
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan
{
    public interface IEnvironmentScanner
    {
        Task Process(EnvironmentScanProcessOptions options);

        void CleanUp();
    }
}
