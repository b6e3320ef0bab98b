/*
 * Gates a migration start on the licence's volume cap: the batch leads to its project, the
 * project's licence key and domain go to the volume cap requester, and the static Check judges the
 * returned state. Check holds the whole rule and can be called alone with raw figures.
 */
using MelveVia.Grpc.Common.Models.Enums;
using LicenseType = MelveVia.Migrate.Migration.Core.LicenseV2.LicenseType;
using MelveVia.Migrate.Common;
using ObbeNo.Common.Models.VolumeCap;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.MigrationValidation.Interfaces;
using ObbeNo.Domain.VolumeSizeValidator;

namespace ObbeNo.Domain.MigrationValidation.Validators;

/// <summary>
/// A licensed project whose volume cap is used up may not migrate more: VolumeCapReached at the
/// cap, VolumeCapReachedExceeded past it, unless the licence allows going over. A volume state the
/// licence tracker refuses fails the check (LicenseCheckFailed); a project without a licence key
/// is left to the licence validator.
/// </summary>
public class MigrationVolumeCapValidator<TParameters>(
    IConfigurationRepository configurationRepository,
    IProjectRepository projectRepository,
    IVolumeCapRequester volumeCapRequester) : IMigrationVolumeCapValidator<TParameters>
    where TParameters : MigrationValidationParameters
{
    public Task<MigrationValidationResult> Validate(TParameters parameters)
    {
        var entry = configurationRepository.GetById(parameters.ConfigurationId);
        // A batch id with no stored batch fails before any licence lookup.
        if (entry == null)
        {
            return Task.FromResult(MigrationValidationResult.Failure(MigrationValidationErrorCode.ConfigurationIsInvalid));
        }

        var licenseKey = projectRepository.GetLicense(entry.ProjectId)?.LicenseKey;
        if (string.IsNullOrEmpty(licenseKey))
        {
            return Task.FromResult(MigrationValidationResult.Success);
        }

        try
        {
            // A project that is not found still queries the requester, with an empty domain.
            var domain = projectRepository.GetById(entry.ProjectId)?.Domain ?? string.Empty;
            var state = volumeCapRequester.GetVolumeState(new VolumeCapRequestParameters(domain, licenseKey, LicenseType.Migrate), true);
            return Task.FromResult(Check(state.Capped, state.CapSize, state.SizeDocuments, state.Status));
        }
        catch (LicenseException ex)
        {
            // The requester's message is kept under "Message" for the caller to show.
            return Task.FromResult(MigrationValidationResult.Failure(MigrationValidationErrorCode.LicenseCheckFailed, new Dictionary<string, object> { ["Message"] = ex.Message }));
        }
    }

    public static MigrationValidationResult Check(bool capped, long capSize, long sizeDocuments, VolumeCapStatus status)
    {
        // A cap size of zero or less counts as no cap; usage must be strictly below the cap to
        // pass, so usage equal to the cap already fails.
        if (!capped || capSize <= 0 || sizeDocuments < capSize || status == VolumeCapStatus.OverLimitAllowed)
        {
            return MigrationValidationResult.Success;
        }

        // With capSize 100: sizeDocuments 100 gives VolumeCapReached with CapScope 100 and
        // RemainingCapScope 0; sizeDocuments 120 gives VolumeCapReachedExceeded with no figures.
        return sizeDocuments > capSize
            ? MigrationValidationResult.Failure(MigrationValidationErrorCode.VolumeCapReachedExceeded)
            : MigrationValidationResult.Failure(MigrationValidationErrorCode.VolumeCapReached,
                new Dictionary<string, object> { ["CapScope"] = capSize, ["RemainingCapScope"] = 0L });
    }
}
