/*
 * Request for adding a migration item; it reuses every rule of the shared migration item
 * validator.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

/// <summary>
/// The body is empty, so all properties come from MigrationItemRequest.
/// </summary>
public class AddMigrationItemRequest : MigrationItemRequest;

public class AddMigrationItemRequestValidator : AbstractValidator<AddMigrationItemRequest>
{
	public AddMigrationItemRequestValidator()
	{
		// Include merges the base validator's rules into this one, so both run as one validation.
		Include(new MigrationItemRequestValidator());
	}
}
