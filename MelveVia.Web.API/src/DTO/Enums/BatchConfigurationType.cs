/*
 * Two batch configuration choices, with implicit values Disable = 0 and Delete = 1.
 */
namespace MelveVia.Web.API.DTO.Enums
{
    public enum BatchConfigurationType
    {
        Disable,
        Delete
    }
}
