using MelveVia.Migrate.Common;

namespace MelveVia.Web.API.DTO.Response;

/// <summary>
///     Represents the UploadDomainReplacementFileResponse object.
/// </summary>
public class UploadDomainReplacementFileResponse
{
    /// <summary>
    ///     Gets or sets the FileName.
    /// </summary>
    public string FileName { get; set; } = string.Empty;

    /// <summary>
    ///     Gets or sets the RelativePath.
    /// </summary>
    public string RelativePath { get; set; } = string.Empty;

    /// <summary>
    ///     Gets or sets the Items.
    /// </summary>
    public List<NameValueStringPair> Items { get; set; } = new List<NameValueStringPair>();
}
