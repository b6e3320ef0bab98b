// Starts two stand-in servers on this machine until stopped (Ctrl+C): the Microsoft identity platform's sign-in
// server (stubs/Microsoft.Identity.LocalAuthority) and Google Cloud Storage's server (stubs/Google.Apis.LocalApi,
// from the folder 'storage' of GOOGLE_APIS_LOCAL_ROOT), on the ports given on the command line; prints each address
// as the setting that points the product at it.
// dotnet run --project stubs/LocalServers -- <sign-in port> <storage port>
using Stubs.GoogleApis;
using Stubs.MicrosoftIdentity;

using var authority = new LocalAuthorityServer(int.Parse(args[0]));
using var storage = new LocalApiServer(new LocalStorageApi(), "storage.googleapis.com", int.Parse(args[1]));
Console.WriteLine($"MICROSOFT_IDENTITY_EMULATOR_HOST={authority.Address}");
Console.WriteLine($"STORAGE_EMULATOR_HOST={storage.Address}");
Thread.Sleep(Timeout.Infinite);
