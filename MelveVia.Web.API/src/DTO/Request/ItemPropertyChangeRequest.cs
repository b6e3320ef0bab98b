/*
 * Extends MigrationChangeRequest with an item type string, and the nested validator checks only
 * that Type is non-blank.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

#region

#endregion



public class ItemPropertyChangeRequest : MigrationChangeRequest
{
    public string Type { get; set; }

    public class ItemPropertyChangeRequestValidator : AbstractValidator<ItemPropertyChangeRequest>
    {
        public ItemPropertyChangeRequestValidator()
        {
            RuleFor(e => e.Type).NotEmpty()
                .WithMessage("Item Type is required.");
        }
    }
}
