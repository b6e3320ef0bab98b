namespace MelveVia.Migrate.Migration.Zimbra
{
    /// <summary>
    /// Which endpoint a SOAP request goes to, and which token it carries: Admin (the admin endpoint,
    /// with the admin token), Service (the mail endpoint, acting as the delegated user) and
    /// Authentication (the admin endpoint, with no token yet).
    /// </summary>
    public enum SoapRequestKind
    {
        Admin,
        Service,
        Authentication
    }
}
