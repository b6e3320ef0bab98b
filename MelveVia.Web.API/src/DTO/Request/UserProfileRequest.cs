/*
 * Carries editable user profile fields. Name, phone and address go through a sanitizing JSON
 * converter. The validator then requires first name, last name and login to match a pattern that
 * excludes markup, and rejects a mismatch with the markup message.
 */
using System.Text.Json.Serialization;
using MelveVia.Migrate.Domain.Constants;
using FluentValidation;
using ObbeNo.Domain.Json;

namespace MelveVia.Web.API.DTO.Request;

public class UserProfileRequest
{
    [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
    public string? FirstName { get; set; }

    [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
    public string? LastName { get; set; }
    /// <summary>
    /// Login has no sanitizing converter, so the validator's markup pattern is its only check here.
    /// </summary>
    public string? Login { get; set; }

    [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
    public string? Phone { get; set; }

    [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
    public string? Address { get; set; }

    public bool PasswordResetRequired { get; set; }
}

public class UserProfileRequestValidator : AbstractValidator<UserProfileRequest>
{
    public UserProfileRequestValidator()
    {
        // FluentValidation's Matches lets null values pass, so omitted names and logins are
        // accepted. Phone and Address have no validator rule at all.
        RuleFor(x => x.FirstName)
            .Matches(CommonPatterns.INPUT_WITHOUT_MARKUP)
            .WithMessage(SystemResources.InputContainsMarkup);
        RuleFor(x => x.LastName)
            .Matches(CommonPatterns.INPUT_WITHOUT_MARKUP)
            .WithMessage(SystemResources.InputContainsMarkup);
        RuleFor(x => x.Login)
            .Matches(CommonPatterns.INPUT_WITHOUT_MARKUP)
            .WithMessage(SystemResources.InputContainsMarkup);
    }
}
