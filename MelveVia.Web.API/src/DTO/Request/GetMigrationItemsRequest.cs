/*
 * Describes a paged, searchable and sortable listing of migration items for one configuration. It
 * has nullable per-workload flags and export and import user-type filters. A FluentValidation
 * validator requires the configuration id.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.Attributes;
using FluentValidation;
using ObbeNo.DataAccess.Models;

namespace MelveVia.Web.API.DTO.Request;

public class GetMigrationItemsRequest
{
  [AuthorizationMap(Attributes.ParameterMap.ConfigurationId)]
  [UserInfoProviderMap(UserInfoProviderParameterType.ConfigurationId)]
  public Guid ConfigurationId { get; set; }
  public bool? Calendar { get; set; }
  public bool? Channels { get; set; }
  public bool? Contacts { get; set; }
  public bool? Drive { get; set; }

  /// <summary>
  /// Both user-type lists start empty rather than null, so they can be enumerated without a null
  /// check.
  /// </summary>
  public List<UserType> ExportUserTypes { get; set; } = [];

  public List<UserType> ImportUserTypes { get; set; } = [];
  public bool? LinksParser { get; set; }
  public bool? Mail { get; set; }
  public bool? Migrate { get; set; }
  public bool? Notes { get; set; }
  public int? PageLength { get; set; }
  /// <summary>
  /// PageStart defaults to 0 when omitted, while PageLength stays null. An explicit null can still
  /// reach either one.
  /// </summary>
  public int? PageStart { get; set; } = 0;
  public bool? Priority { get; set; }
  public string? SearchText { get; set; }
  public bool? Sites { get; set; }
  public string? SortingColumn { get; set; }
  public SortingDirection? SortingDirection { get; set; }
  public bool? Tasks { get; set; }
}

public class GetMigrationItemsRequestValidator : AbstractValidator<GetMigrationItemsRequest>
{
  public GetMigrationItemsRequestValidator()
  {
    // NotEmpty on a Guid rejects the default value, so a request that omits ConfigurationId fails
    // with the IdRequired message.
    RuleFor(e => e.ConfigurationId).NotEmpty().WithMessage(Messages.Migrate.IdRequired);
  }
}
