/*
 * Adds no rules of its own, so any checks come from Microsoft365SettingsValidator.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections
{
  public class Microsoft365OnlineArchiveSettingsValidator : Microsoft365SettingsValidator<Microsoft365OnlineArchiveSettingsDto>
  {
    public Microsoft365OnlineArchiveSettingsValidator()
    {
    }
  }
}
