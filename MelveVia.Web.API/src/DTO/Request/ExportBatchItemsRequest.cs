/*
 * Requests an export of batch items for one configuration, with a flag marking it as a user
 * export; the nested validator requires a non-empty configuration id.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class ExportBatchItemsRequest
{
    [UserInfoProviderMap(UserInfoProviderParameterType.ConfigurationId)]
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
    public bool IsUserExport { get; set; }

    public class ExportBatchItemsRequestValidator : AbstractValidator<ExportBatchItemsRequest>
    {
        public ExportBatchItemsRequestValidator()
        {
            RuleFor(v => v.ConfigurationId).NotEmpty().WithMessage("ConfigurationId is required.");
        }
    }
}
