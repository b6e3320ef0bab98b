/*
 * Validates a GeneralAdvancedSettingsDto with FluentValidation, checking each setting only when it
 * has a value. The Address rule and the numeric range rules come from extension methods that take
 * the DTO property's name through nameof, so the checks follow whatever is declared on that
 * property rather than being fixed here.
 */
using MelveVia.Web.API.DTO.ConfigurationSettings;
using MelveVia.Migrate.Common;
using FluentValidation;
using ObbeNo.Domain.Extensions;
using ObbeNo.Domain.Properties;

namespace MelveVia.Web.API.DTO.ConfigurationSettings;

public class GeneralAdvancedSettingsDtoValidator : AbstractValidator<GeneralAdvancedSettingsDto>
{
    public GeneralAdvancedSettingsDtoValidator()
    {
        // Null or empty addresses skip the pattern rule, so leaving the field blank is accepted.
        RuleFor(x => x.Address)
            .MatchesRegularExpressionFromAttribute(nameof(GeneralAdvancedSettingsDto.Address))
            .When(x => !string.IsNullOrEmpty(x.Address));

        // Null means the setting was not supplied and passes with no range check.
        RuleFor(x => x.MemoryUsageMinimumAvailableMemoryInMBytes)
            .InclusiveBetweenRangeFromAttribute(nameof(GeneralAdvancedSettingsDto.MemoryUsageMinimumAvailableMemoryInMBytes))
            .When(x => x.MemoryUsageMinimumAvailableMemoryInMBytes != null);

        RuleFor(x => x.ItemExportDelay)
            .InclusiveBetweenRangeFromAttribute(nameof(GeneralAdvancedSettingsDto.ItemExportDelay))
            .When(x => x.ItemExportDelay != null);

        RuleFor(x => x.CollectCpuUsageInterval)
            .InclusiveBetweenRangeFromAttribute(nameof(GeneralAdvancedSettingsDto.CollectCpuUsageInterval))
            .When(x => x.CollectCpuUsageInterval != null);

        // This nullable value is tested with HasValue, which acts the same as the != null
        // conditions above.
        RuleFor(x => x.RunHistoryRetentionCount)
            .InclusiveBetweenRangeFromAttribute(nameof(GeneralAdvancedSettingsDto.RunHistoryRetentionCount))
            .When(x => x.RunHistoryRetentionCount.HasValue);
    }
}
