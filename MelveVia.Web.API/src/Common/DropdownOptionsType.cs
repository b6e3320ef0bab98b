/*
 * Lists the two kinds of options a dropdown can be filled with.
 */
namespace MelveVia.Web.API.Common;

public enum DropdownOptionsType
{
    GoogleTimeZone,
    WindowsTz
}
