using FluentValidation;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Web.API.DTO.Connections;

/// <summary>
/// Settings for a connection to a Google Cloud Storage bucket.
/// </summary>
public class GoogleCloudConnectionSettingsDto : IGoogleSettingsDto, IConnectionSettingsDto
{
    public required string DomainName { get; set; }

    public string? JsonKeyPath { get; set; }

    public string? PrivateKeyPath { get; set; }

    public GoogleAuthenticationMethod GoogleAuthenticationMethod { get; set; }

    public string? ServiceAccountEmailAddress { get; set; }

    public required string BucketName { get; set; }
}

/// <summary>
/// Validator for the <see cref="GoogleCloudConnectionSettingsDto"/> class.
/// </summary>
public class GoogleCloudConnectionSettingValidator : GoogleSettingsValidator<GoogleCloudConnectionSettingsDto>
{
    public GoogleCloudConnectionSettingValidator()
    {
        RuleFor(x => x.BucketName).NotEmpty().WithMessage("You must specify the bucket name");
    }
}
