namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// How a Google service account authenticates: a P12 certificate or a JSON key.
    /// </summary>
    public enum GoogleAuthenticationMethod
    {
        P12,
        JSON,
        ServiceAccount,
        Certificate = P12,
        PKCS12Certificate = P12,
        ServiceAccounCertificate = P12,
        PrivateKey = P12,
        JsonKey = JSON
    }
}
