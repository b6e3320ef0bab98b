/*
 * Carries the project id, bound from the "projectId" route value, for a project's connection batch
 * overview.
 */
using MelveVia.Web.API.Attributes;
using Microsoft.AspNetCore.Mvc;

namespace MelveVia.Web.API.DTO.Request;

public class GetProjectConnectionBatchesOverviewRequest
{
  /// <summary>
  ///   Project ID
  /// </summary>
  [AuthorizationMap(Attributes.ParameterMap.ProjectId)]
  [FromRoute(Name = "projectId")]
  public Guid ProjectId { get; set; }
}
