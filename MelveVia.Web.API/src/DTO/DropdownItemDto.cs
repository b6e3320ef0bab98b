/*
 * Pairs a string value with display text, and both start null.
 */
namespace MelveVia.Web.API.DTO;

public class DropdownItemDto
{
    public string Value { get; set; }

    public string Text { get; set; }
}
