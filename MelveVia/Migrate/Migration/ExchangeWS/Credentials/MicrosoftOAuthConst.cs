namespace MelveVia.Migrate.Migration.ExchangeWS.Credentials;

/// <summary>
/// Stand-in for the OAuth constants the token cache key is built from; the value the product
/// used is not in the repository, so the name stands for it. Any fixed value keeps keys stable
/// within one build.
/// </summary>
internal static class MicrosoftOAuthConst
{
    public const string APP_NAME = nameof(APP_NAME);
}
