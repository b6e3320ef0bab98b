/*
 * Static methods that pass a string or byte array plus a key string to ProtectedRuntime's Invoke
 * under the current context and cast back the returned result.
 */
namespace MelveVia.Migrate.Common.Crypto;

public static class CryptoMigrator
{
    public static string ReEncryptToActual(string value, string keyStr)
    {
        return (string)ProtectedRuntime.GetInstance().Invoke(ProtectedRuntime.GetContext(), "bFtZ*Unsr^", new object[] { value, keyStr });
    }

    public static byte[] ReEncryptToActual(byte[] value, string keyStr)
    {
        return (byte[])ProtectedRuntime.GetInstance().Invoke(ProtectedRuntime.GetContext(), "je8EDUnsr]", new object[] { value, keyStr });
    }
}
