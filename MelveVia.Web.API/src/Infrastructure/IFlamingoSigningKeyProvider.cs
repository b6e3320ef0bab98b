/*
 * Declares a source, taking no arguments, of a SymmetricSecurityKey from the IdentityModel tokens
 * library.
 */
using Microsoft.IdentityModel.Tokens;

namespace MelveVia.Web.API.Infrastructure;

public interface IFlamingoSigningKeyProvider
{
    SymmetricSecurityKey GetKey();
}
