// Stands in for the server side of VaultService's API (see VaultService.cs): what the local folder does with its calls.
using Stubs.GoogleApis;

namespace Google.Apis.Vault.v1;

internal sealed class VaultApi() : LocalApi("v1/")
{
}
