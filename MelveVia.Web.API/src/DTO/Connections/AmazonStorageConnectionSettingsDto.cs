using FluentValidation;
using ObbeNo.Domain.Attributes;

namespace MelveVia.Web.API.DTO.Connections;

/// <summary>
/// Settings for an Amazon Storage connection to write to an Amazon S3 bucket
/// when saving PST files.
/// </summary>
public class AmazonStorageConnectionSettingsDto : IConnectionSettingsDto
{
    /// <summary>
    /// The AWS domain name (for example amazonaws.com). This is used to configure
    /// the connection endpoint.
    /// </summary>
    public required string DomainName { get; set; }

    /// <summary>
    /// The task runner uses this key to write save PST files to your S3 bucket.
    /// </summary>
    public required string AccessKey { get; set; }

    /// <summary>
    /// The task runner uses this secret to write PST files to your S3 bucket.
    /// </summary>
    [WriteOnlySecret]
    public required string SecretKey { get; set; }

    /// <summary>
    /// The bucket name (for example 'mydata-backups').
    /// </summary>
    public required string BucketName { get; set; }

    /// <summary>
    /// The region the bucket is located in (for example 'us-east-1').
    /// </summary>
    public required string BucketRegion { get; set; }
}

/// <summary>
/// Validator for the <see cref="AmazonStorageConnectionSettingsDto"/> class.
/// </summary>
public class AmazonStorageConnectionSettingsDtoValidator : AbstractValidator<AmazonStorageConnectionSettingsDto>
{
    /// <summary>
    /// Secret, domain, access key, bucket name and region rules. Each RuleFor is independent, so
    /// one missing field does not hide errors on the others.
    /// </summary>
    public AmazonStorageConnectionSettingsDtoValidator()
    {
        RuleFor(c => c.DomainName).NotEmpty().WithMessage("'Domain Name' is required.");
        RuleFor(c => c.AccessKey).NotEmpty().WithMessage("'Access Key' is required.");

        // FluentValidation runs rules inside a named rule set only when that set is requested.
        // Plain validation therefore never checks SecretKey, which allows a save that leaves it
        // blank.
        RuleSet("DoNotCheckSecret", () =>
        {
            // Runs only with "DoNotCheckSecret" selected; callers must ask for that set to require
            // the key.
            RuleFor(c => c.SecretKey).NotEmpty().WithMessage("Secret Key is required.");
        });

        RuleFor(c => c.BucketName).NotEmpty().WithMessage("'Bucket Name' is required.");
        RuleFor(c => c.BucketRegion).NotEmpty().WithMessage("'Bucket Region' is required.");
    }
}
