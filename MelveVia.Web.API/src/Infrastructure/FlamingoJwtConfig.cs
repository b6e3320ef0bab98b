/*
 * Issuer, with a built-in default, and base64 signing key for token validation.
 */
namespace MelveVia.Web.API.Infrastructure;


public class FlamingoJwtConfig
{
    public string ValidIssuer { get; set; } = "DordeNiaVeltaTiaFlamingoAPI";
    public string SigningKey { get; set; } = string.Empty;
}
