using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Web.API.DTO;

/// <summary>
///     Represents the TestResult object.
/// </summary>
public class TestResultDto
{
    /// <summary>
    ///     Gets or sets the Id.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    ///     Gets or sets the Name.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    ///     Gets or sets the Status.
    /// </summary>
    public TestConnectionStatus Status { get; set; }

    /// <summary>
    ///     Gets or sets the Message.
    /// </summary>
    public string Message { get; set; } = string.Empty;

    /// <summary>
    ///     Gets or sets the ExtraInformation.
    /// </summary>
    public TestResultExtraInformationDto ExtraInformation { get; set; }
}
