using System.Security.Cryptography;
using System.Text.Json;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.Domain.Jwt;

/// <summary>
/// The signing secret, issuer, audience and key id of one kind of token (the portal's, or the
/// services'), kept in the app metadata under the token's AppMetadataType. The first program
/// that asks creates them: a random 64-byte secret and a random instance id that names the
/// issuer and audience. They are read once and kept until <see cref="Invalidate"/>.
/// </summary>
public class JwtSecretProvider : IJwtSecretProvider
{
    private readonly AppMetadataType _type;
    private readonly InstanceIdSource _instanceIdSource;
    private readonly IAppMetadataRepository _appMetadataRepository;
    private readonly object _gate = new();
    private JwtSecret _secret;

    public JwtSecretProvider(AppMetadataType type, InstanceIdSource instanceIdSource, IAppMetadataRepository appMetadataRepository)
    {
        _type = type;
        _instanceIdSource = instanceIdSource;
        _appMetadataRepository = appMetadataRepository ?? throw new ArgumentNullException(nameof(appMetadataRepository));
    }

    public byte[] GetSecretKey() => Convert.FromBase64String(GetSecret().Secret);

    public string GetIssuer() => "MelveVia/" + GetSecret().InstanceId;

    public string GetAudience() => "MelveVia/" + GetSecret().InstanceId;

    public string GetKeyId() => GetSecret().KeyId;

    public void Invalidate()
    {
        lock (_gate)
        {
            _secret = null;
        }
    }

    private JwtSecret GetSecret()
    {
        lock (_gate)
        {
            if (_secret == null)
            {
                var stored = _appMetadataRepository.GetValue(_type) ?? _appMetadataRepository.AddValue(_type, JsonSerializer.Serialize(new JwtSecret
                {
                    Secret = Convert.ToBase64String(RandomNumberGenerator.GetBytes(64)),
                    KeyId = Guid.NewGuid().ToString("N"),
                    InstanceId = Guid.NewGuid().ToString("N")
                }));
                _secret = JsonSerializer.Deserialize<JwtSecret>(stored)
                          ?? throw new InvalidOperationException($"The {_type} token secret cannot be read ({_instanceIdSource}).");
            }

            return _secret;
        }
    }

    private sealed class JwtSecret
    {
        public string Secret { get; set; }

        public string KeyId { get; set; }

        public string InstanceId { get; set; }
    }
}
