/*
 * Validates a migration item request: ConfigurationId must be non-empty, and ExportType and
 * ImportType must each be a defined member of their enum.
 */
using System.ComponentModel.DataAnnotations;
using MelveVia.Web.API.Attributes;
using MelveVia.Migrate.Migration.Core;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request
{
    public class MigrationItemRequestValidator : AbstractValidator<MigrationItemRequest>
    {
        public MigrationItemRequestValidator()
        {
            RuleFor(x => x.ConfigurationId)
                .NotEmpty()
                .WithMessage("ConfigurationId is required.");
            // The error text is built when the validator is constructed and lists every UserType
            // member as Name(number), so a member Foo with value 2 appears as Foo(2).
            RuleFor(x => x.ExportType)
                .IsInEnum()
                .WithMessage(
                    $"ExportType value is incorrect. It should be one of the values: {string.Join(",", Enum.GetValues(typeof(UserType)).Cast<UserType>().Select(a => $"{a}({(int)a})"))}.");
            RuleFor(x => x.ImportType)
                .IsInEnum()
                .WithMessage(
                    $"ImportType value is incorrect. It should be one of the values: {string.Join(",", Enum.GetValues(typeof(UserType)).Cast<UserType>().Select(a => $"{a}({(int)a})"))}.");
        }
    }
}
