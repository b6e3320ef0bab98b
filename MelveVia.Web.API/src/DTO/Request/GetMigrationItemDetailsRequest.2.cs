/*
 * Carries the filters for a detail listing of migration items in one configuration and migration
 * area: result status and migration type, archive choice, paging, owner and parent narrowing,
 * parallel migration slave and migration path ids. No validator is declared here, so paging values
 * left unset stay at 0.
 */
using System.ComponentModel.DataAnnotations;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Web.API.Attributes;
using FluentValidation;
using Microsoft.AspNetCore.Mvc;
using ObbeNo.Common.Models;

namespace MelveVia.Web.API.DTO.Request;

public class GetMigrationItemDetailsRequest
{
  /// <summary>
  /// Tagged for both authorization and user-info mapping as the configuration id.
  /// </summary>
  [AuthorizationMap(Attributes.ParameterMap.ConfigurationId)]
  [UserInfoProviderMap(UserInfoProviderParameterType.ConfigurationId)]
  public Guid ConfigurationId { get; set; }

  [AuthorizationMap(Attributes.ParameterMap.MigrationAreaId)]
  public Guid MigrationAreaId { get; set; }

  /// <summary>
  /// `null!` only silences the nullable warning; the value stays null until binding sets it.
  /// </summary>
  public string UserId { get; set; } = null!;

  public MigrationResultType MigrationItemStatus { get; set; }
 
  public MigrationType MigrationType { get; set; }

  public int ArchiveId { get; set; }

  public bool IsArchive { get; set; }
  public int PageNumber { get; set; }
  public int PageSize { get; set; }


  public string? OwnerId { get; set; }
  public string? OwnerPlatformType { get; set; }
  public string? ParentId { get; set; }

  public ParallelMigrationType ParallelMigrationType { get; set; }
  public string? SlaveId { get; set; }
  
  public Guid? MigrationPathId { get; set; }
  public Guid? ResultMigrationPathId { get; set; }
}
