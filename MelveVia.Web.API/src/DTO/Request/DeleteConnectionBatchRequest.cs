/*
 * Request naming the batch configuration to delete; its ConfigurationId is tagged for
 * authorization mapping.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class DeleteConnectionBatchRequest
{
	[AuthorizationMap(ParameterMap.ConfigurationId)]
	public Guid ConfigurationId { get; set; }
}

public class DeleteConnectionBatchRequestValidator : AbstractValidator<DeleteConnectionBatchRequest>
{
	public DeleteConnectionBatchRequestValidator()
	{
		// NotEmpty rejects the default Guid, so a request that omits ConfigurationId fails with
		// V_103.
		RuleFor((DeleteConnectionBatchRequest o) => o.ConfigurationId).NotEmpty().WithMessage("V_103");
	}
}
