/*
 * Adds to the partial Registry class a private callback type taking the registry and an entry,
 * plus a one-flag struct.
 */
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

using global::System.Runtime.InteropServices;
internal sealed partial class Registry {
private delegate void RelayHandler(Registry registry, bw entry);
private struct RelayFlags {
public bool Active;
}
}
