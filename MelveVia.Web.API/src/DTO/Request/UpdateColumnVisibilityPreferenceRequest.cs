/*
 * Carries a configuration ID and one boolean per table column telling whether that column is
 * shown. The validator requires only a non-empty ConfigurationId; the flags are not checked
 * against each other, so every combination is accepted, including all columns hidden. Because each
 * flag is a plain bool, a request that never sets one holds false for it, so that column counts as
 * hidden.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class UpdateColumnVisibilityPreferenceRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
    /// <summary>
    /// Each Show…Col flag below is independent; true shows the column named in the property, false
    /// hides it.
    /// </summary>
    public bool ShowArchivePathCol { get; set; }
    public bool ShowCalendarCol { get; set; }
    public bool ShowChannelsCol { get; set; }
    public bool ShowContactsCol { get; set; }
    public bool ShowFamilyNameCol { get; set; }
    public bool ShowDocPathCol { get; set; }
    public bool ShowDocPathDestCol { get; set; }
    public bool ShowDriveCol { get; set; }
    public bool ShowExportNameCol { get; set; }
    public bool ShowImportNameCol { get; set; }
    public bool ShowMailCol { get; set; }
    public bool ShowGivenNameCol { get; set; }
    public bool ShowNotesCol { get; set; }
    public bool ShowPasswordCol { get; set; }
    public bool ShowSitesCol { get; set; }
    public bool ShowTasksCol { get; set; }
    public bool ShowLinksParserCol { get; set; }
}

public class UpdateColumnVisibilityPreferenceRequestValidator
    : AbstractValidator<UpdateColumnVisibilityPreferenceRequest>
{
    public UpdateColumnVisibilityPreferenceRequestValidator()
    {
        RuleFor(x => x.ConfigurationId)
            .NotEmpty()
            .WithMessage("A valid configuration ID must be provided.");
    }
}
