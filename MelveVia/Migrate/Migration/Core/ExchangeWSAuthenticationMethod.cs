namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// How the Exchange web services connection authenticates.
    /// </summary>
    public enum ExchangeWSAuthenticationMethod
    {
        Basic,
        Modern,
        Office365AccountDelegation,
        Office365GraphAuthentication,
        Certificate,
        ApplicationPermissions,
        OAuth = Modern,
        MicrosoftGraph = Office365GraphAuthentication,
        AzureAppCertificateAuthentication = Certificate
    }
}
