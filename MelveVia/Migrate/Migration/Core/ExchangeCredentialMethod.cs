namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Whose credentials the Exchange connection uses: the admin's with impersonation, or each user's own.
    /// </summary>
    public enum ExchangeCredentialMethod
    {
        None,
        Impersonation,
        Admin,
        OwnCredentials,
        AdminCredentials = Admin
    }
}
