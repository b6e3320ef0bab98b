/*
 * Applies every MigrationItemRequestValidator rule to the inherited fields, then requires
 * MigrationItemId above zero, so an unset ID (default 0) fails.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request
{
    public class UpdateMigrationItemRequestValidator : AbstractValidator<UpdateMigrationItemRequest>
    {
        public UpdateMigrationItemRequestValidator()
            : base()
        {
            Include(new MigrationItemRequestValidator());

            RuleFor(e => e.MigrationItemId)
                .GreaterThan(0);
        }
    }
}
