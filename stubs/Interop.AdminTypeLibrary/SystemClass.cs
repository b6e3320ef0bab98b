// Stand-in for the GroupWise administration COM interop (Interop.AdminTypeLibrary, not served): the system object.
// The GroupWise administration client can't run here, so creating it fails as it does where it is not installed.
using System.Runtime.InteropServices;

namespace Interop.AdminTypeLibrary;

public partial class SystemClass
{
    public SystemClass()
    {
        throw GroupWiseAdmin.NotAvailable();
    }
}

internal static class GroupWiseAdmin
{
    /// <summary>REGDB_E_CLASSNOTREG: the GroupWise administration classes are not registered on this machine.</summary>
    internal static COMException NotAvailable()
    {
        return new COMException("The GroupWise administration client is not installed on this machine (stand-in).", unchecked((int)0x80040154));
    }
}
