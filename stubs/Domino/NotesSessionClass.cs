// Stand-in for Domino, the Lotus Notes client's COM interop (not served): the session object. The Notes client
// can't run here, so creating it fails as it does where the client is not installed.
using System.Runtime.InteropServices;

namespace Domino;

public partial class NotesSessionClass
{
    public NotesSessionClass()
    {
        throw NotesClient.NotAvailable();
    }
}

internal static class NotesClient
{
    /// <summary>REGDB_E_CLASSNOTREG: the Notes client's COM classes are not registered on this machine.</summary>
    internal static COMException NotAvailable()
    {
        return new COMException("The Lotus Notes client is not installed on this machine (stand-in).", unchecked((int)0x80040154));
    }
}

/// <summary>As in the interop, "new NotesSession()" creates the session class.</summary>
[ComImport]
[Guid("5f1b8f2e-7c1d-4a8e-9d0b-3c6e2a4b7d10")]
[CoClass(typeof(NotesSessionClass))]
public partial interface NotesSession
{
}
