using MelveVia.Migrate.Migration.Core;
using FluentValidation;
using ObbeNo.DataAccess.Interfaces;
using ObbeNo.Domain.Attributes;

namespace MelveVia.Web.API.DTO.Connections;

/// <summary>
/// Settings for an Azure Storage connection to write to an Azure Blob Storage container
/// or fileshare when saving PST files.
/// </summary>
public class AzureStorageConnectionSettingsDto : IConnectionSettingsDto
{
    /// <summary>
    /// The storage domain name. This is used to configure
    /// the connection endpoint.
    /// </summary>
    public required string DomainName { get; set; }

    /// <summary>
    /// The name of the storage account. This is used to identify the account and
    /// configure the connection endpoint.
    /// </summary>
    public required string StorageAccountName { get; set; }

    /// <summary>
    /// The task runner uses this key to write save PST files to your storage account.
    /// </summary>
    [WriteOnlySecret]
    public required string StorageAccountKey { get; set; }

    /// <summary>
    /// The Azure environment the storage account is located in.
    /// </summary>
    public required AzureEnvironment AzureEnvironment { get; set; }

    /// <summary>
    /// The container name (for blob storage) or fileshare name (for Azure fileshare) 
    /// that PST files are written to.
    /// </summary>
    public required string ContainerName { get; set; }
}

/// <summary>
/// Validator for the <see cref="AzureStorageConnectionSettingsDto"/> class.
/// </summary>
public class AzureStorageConnectionSettingsValidator : AbstractValidator<AzureStorageConnectionSettingsDto>
{
    /// <summary>
    /// Requires the domain, account, key and container, then checks their formats. AzureEnvironment
    /// has no rule here.
    /// </summary>
    public AzureStorageConnectionSettingsValidator()
    {
        RuleFor(c => c.DomainName).NotEmpty().WithMessage("'Domain Name' is required.");
        RuleFor(c => c.StorageAccountName).NotEmpty().WithMessage("'Storage Account Name' is required.");

        // Rules in this named set run only when it is requested, so default validation accepts an
        // empty StorageAccountKey.
        RuleSet("DoNotCheckSecret", () =>
        {
            RuleFor(c => c.StorageAccountKey).NotEmpty().WithMessage("Storage Account Key is required.");
        });
        
        RuleFor(c => c.ContainerName).NotEmpty().WithMessage("'Container Name' is required.");
        // Separate from the NotEmpty rule above, so both rules run. An empty value may report both
        // 'required' and 'not valid'.
        RuleFor(c => c.DomainName).Matches(RegexHelpers.DomainNameRegex).WithMessage("'Domain Name' is not valid.");
        // Format comes from RegexHelpers.StorageAccountNameRegex, which is not defined here.
        // Changing that pattern changes what this endpoint accepts.
        RuleFor(c => c.StorageAccountName).Matches(RegexHelpers.StorageAccountNameRegex).WithMessage("'Storage Account Name' is not valid.");
        // The one pattern covers both blob container and fileshare names, since ContainerName
        // holds either.
        RuleFor(c => c.ContainerName).Matches(RegexHelpers.ContainerNameRegex).WithMessage("'Container Name' is not valid.");
    }
}
