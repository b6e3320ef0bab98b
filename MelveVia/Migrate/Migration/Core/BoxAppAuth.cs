/*
 * JSON model for Box app authentication: a public key id, a private key and a passphrase, mapped
 * to camelCase names. It is nested under BoxAppSettings.AppAuth and carries no logic or defaults.
 */
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core;

public class BoxAppAuth
{
    private string _publicKeyID;
    private string _privateKey;
    private string _passphrase;

    public BoxAppAuth()
    {
    }

    [JsonProperty(PropertyName = "publicKeyID")]
    public string PublicKeyID
    {
        get => _publicKeyID;
        set => _publicKeyID = value;
    }

    [JsonProperty(PropertyName = "privateKey")]
    public string PrivateKey
    {
        get => _privateKey;
        set => _privateKey = value;
    }

    [JsonProperty(PropertyName = "passphrase")]
    public string Passphrase
    {
        get => _passphrase;
        set => _passphrase = value;
    }
}
