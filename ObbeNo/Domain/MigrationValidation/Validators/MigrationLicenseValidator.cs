using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Interfaces;
using ObbeNo.Domain.License;
using ObbeNo.Domain.MigrationValidation.Interfaces;

namespace ObbeNo.Domain.MigrationValidation.Validators;

/// <summary>
/// The project's licence (its data comes from the licence tracker only) must cover the batch's
/// destination domain and platform, and its source platform. A start is refused with
/// LicenseCheckFailed; the schedule page's summary tells MigrationNotAllowed (destination) from
/// ExportNotAllowed (source).
/// </summary>
public class MigrationLicenseValidator<TParameters>(
    IConfigurationRepository configurationRepository,
    IConfigurationProvider configurationProvider,
    ILicenseManager licenseManager,
    ILicenseValidator licenseValidator) : IMigrationLicenceValidator<TParameters>
    where TParameters : MigrationValidationParameters
{
    public Task<MigrationValidationResult> Validate(TParameters parameters)
    {
        var entry = configurationRepository.GetById(parameters.ConfigurationId);
        var configuration = configurationProvider.GetConfiguration(parameters.ConfigurationId);
        if (entry == null || configuration == null)
        {
            return Task.FromResult(MigrationValidationResult.Failure(MigrationValidationErrorCode.ConfigurationIsInvalid));
        }

        var license = licenseManager.GetLicenseInfo(entry.ProjectId, false).Value;
        var destination = licenseValidator.CheckLicense(configuration.ImportDomain, null, configuration.MigrationPlatformImport, license);
        var source = licenseValidator.CheckLicense(configuration.ImportDomain, configuration.MigrationPlatform, configuration.MigrationPlatformImport, license);
        if (source.Status == LicenseStatus.Valid)
        {
            return Task.FromResult(MigrationValidationResult.Success);
        }

        var code = parameters is not ScheduleMigrationValidationParameters ? MigrationValidationErrorCode.LicenseCheckFailed
            : destination.Status != LicenseStatus.Valid ? MigrationValidationErrorCode.MigrationNotAllowed
            : MigrationValidationErrorCode.ExportNotAllowed;
        return Task.FromResult(MigrationValidationResult.Failure(code));
    }
}
