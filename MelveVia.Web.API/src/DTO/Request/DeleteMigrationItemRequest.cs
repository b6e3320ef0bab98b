/*
 * Request deleting a list of migration items within one configuration, with rules on the
 * configuration id and on every item id.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class DeleteMigrationItemRequest
{
	[AuthorizationMap(ParameterMap.ConfigurationId)]
	public Guid ConfigurationId { get; set; }

    /// <summary>
    /// Defaults to an empty list, which the NotEmpty rule then rejects with V_97.
    /// </summary>
    public List<int> MigrationItemIds { get; set; } = new List<int>();
}

public class DeleteMigrationItemRequestValidator : AbstractValidator<DeleteMigrationItemRequest>
{
	public DeleteMigrationItemRequestValidator()
	{
		RuleFor((DeleteMigrationItemRequest o) => o.ConfigurationId).NotEmpty().WithMessage("V_103");
		RuleFor((DeleteMigrationItemRequest o) => o.MigrationItemIds).NotEmpty().WithMessage("V_97");
		// Each id is checked on its own: for [3, 0] the second entry fails with V_98.
		RuleForEach((DeleteMigrationItemRequest o) => o.MigrationItemIds).GreaterThan(0).WithMessage("V_98");
	}
}
