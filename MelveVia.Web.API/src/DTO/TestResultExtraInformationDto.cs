using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Web.API.DTO;

/// <summary>
///     Represents the TestResultExtraInformation object.
/// </summary>
public class TestResultExtraInformationDto
{
    /// <summary>
    ///     Gets or sets the Domain.
    /// </summary>
    public string Domain { get; set; } = string.Empty;

    /// <summary>
    ///     Gets or sets the InformationType.
    /// </summary>
    public InformationType InformationType { get; set; }

    /// <summary>
    ///     Gets or sets the MfaEnabled.
    /// </summary>
    public bool MfaEnabled { get; set; }

    /// <summary>
    ///     Gets or sets the AppPasswordSet.
    /// </summary>
    public bool AppPasswordSet { get; set; }
}
