using Microsoft.AspNetCore.Authentication.JwtBearer;

namespace MelveVia.Web.API
{
    /// <summary>
    /// The names of the web API's authentication schemes.
    /// </summary>
    public static class AuthenticationSchemes
    {
        public const string Bearer = JwtBearerDefaults.AuthenticationScheme;
    }
}
