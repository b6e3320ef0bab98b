/*
 * Holds a configuration id and a file path for a user import from a file, and a separate validator
 * class checks both.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

#region

#endregion



public class ImportUsersFromFileRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }

    public string FilePath { get; set; } = string.Empty;
}

public class ImportUsersFromFileRequestValidator : AbstractValidator<ImportUsersFromFileRequest>
{
    public ImportUsersFromFileRequestValidator()
    {
        RuleFor(e => e.ConfigurationId).NotEmpty()
            .WithMessage("Configuration Id is required.");

        // NotEmpty fails for null, empty or whitespace-only paths, but nothing here checks that
        // the file exists.
        RuleFor(e => e.FilePath).NotEmpty()
            .WithMessage("File Path is required.");
    }
}
