// Stand-in for the GroupWise client's COM interop (Interop.GroupwareTypeLibrary, not served): the application
// object. The GroupWise client can't run here, so creating it fails as it does where the client is not installed.
using System.Runtime.InteropServices;

namespace Interop.GroupwareTypeLibrary;

public partial class Application3Class
{
    public Application3Class()
    {
        throw GroupWiseClient.NotAvailable();
    }
}

internal static class GroupWiseClient
{
    /// <summary>REGDB_E_CLASSNOTREG: the GroupWise client's COM classes are not registered on this machine.</summary>
    internal static COMException NotAvailable()
    {
        return new COMException("The GroupWise client is not installed on this machine (stand-in).", unchecked((int)0x80040154));
    }
}
