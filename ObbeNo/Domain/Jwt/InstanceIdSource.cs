namespace ObbeNo.Domain.Jwt;

/// <summary>
/// Which program asks for a token secret: the portal (web API) or a service that reads the app
/// metadata. Both read the same stored secret, so that a token one signs the other accepts.
/// </summary>
public enum InstanceIdSource
{
    Portal,
    AppMetadata
}
