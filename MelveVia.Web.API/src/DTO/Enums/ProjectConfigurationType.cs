/*
 * Project filter categories, each tied to a localization resource key through
 * LocalizationAttribute.
 */
using ObbeNo.Localization.Attributes;

namespace MelveVia.Web.API.DTO.Enums;

public enum ProjectConfigurationType
{
    /// <summary>
    /// All is set to -1, so the remaining members count on from it: InProgress is 0 and
    /// LicenseErrors is 5. This keeps All outside the range of the real categories.
    /// </summary>
    [LocalizationAttribute("Configuration.ProjectType_All")]
    All = -1,
    [LocalizationAttribute("Configuration.ProjectType_InProgress")]
    InProgress,
    [LocalizationAttribute("Configuration.ProjectType_InQueue")]
    InQueue,
    [LocalizationAttribute("Configuration.ProjectType_Scheduled")]
    Scheduled,
    [LocalizationAttribute("Configuration.ProjectType_Ready")]
    Ready,
    [LocalizationAttribute("Configuration.ProjectType_ConfigurationErrors")]
    ConfigurationErrors,
    [LocalizationAttribute("Configuration.ProjectType_LicenseErrors")]
    LicenseErrors
}
