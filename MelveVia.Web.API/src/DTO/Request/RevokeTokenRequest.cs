/*
 * Holds the refresh token to revoke; the field starts as null.
 */
namespace MelveVia.Web.API.DTO.Request;

public class RevokeTokenRequest
{
    private string token;

    public string Token
    {
        get => token;
        set => token = value;
    }
}
