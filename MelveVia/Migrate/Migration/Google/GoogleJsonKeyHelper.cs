using System.IO;
using System.Security.Cryptography;
using System.Text;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Newtonsoft.Json.Linq;

namespace MelveVia.Migrate.Migration.Google;

/// <summary>
/// Reads the private key of a Google service account's JSON key file.
/// </summary>
public static class GoogleJsonKeyHelper
{
    /// <summary>
    /// The "private_key" of the JSON key file: its stored copy where the settings hold one, else the
    /// file itself.
    /// </summary>
    public static string GetJsonPrivateKey(Configuration configuration, string jsonPath)
    {
        byte[] data = configuration != null ? CertificateHelper.GetFileData(configuration, jsonPath) : null;
        if (data == null && !SafeFileUtils.Exists(jsonPath))
        {
            throw new FileNotFoundException($"Specified JSON key file does not exist: {jsonPath}");
        }

        string json = data != null ? Encoding.UTF8.GetString(data) : File.ReadAllText(jsonPath);
        return (string)JObject.Parse(json)["private_key"];
    }

    /// <summary>
    /// The RSA key of a PEM private key (the "private_key" text of a JSON key file).
    /// </summary>
    public static RSA GetGoogleAuthPrivateKeyFromString(string privateKey)
    {
        ThrowIf.Argument.IsEmpty(privateKey, nameof(privateKey));
        var rsa = RSA.Create();
        rsa.ImportFromPem(privateKey);
        return rsa;
    }
}
