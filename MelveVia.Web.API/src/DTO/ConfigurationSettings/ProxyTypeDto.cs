/*
 * Two proxy choices, with implicit values Default = 0 and Explicit = 1.
 */
namespace MelveVia.Web.API.DTO.ConfigurationSettings
{
    public enum ProxyTypeDto
    {
        Default,
        Explicit
    }
}
