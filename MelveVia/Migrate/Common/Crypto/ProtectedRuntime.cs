namespace MelveVia.Migrate.Common.Crypto;

/// <summary>
/// Stand-in for the runtime of a code protector that ran virtualised method bodies (CryptoMigrator's).
/// Those bodies are not in the repository and are not rebuilt here: Invoke runs nothing and
/// throws NotSupportedException naming the body it was asked for.
/// </summary>
public sealed class ProtectedRuntime
{
    private static readonly ProtectedRuntime Instance = new();

    public static ProtectedRuntime GetInstance() => Instance;

    public static object GetContext() => null;

    public object Invoke(object context, string methodId, object[] arguments)
    {
        throw new System.NotSupportedException($"The protected method body '{methodId}' is not part of this build.");
    }
}
