/*
 * Request body for creating a migration items batch between a source and a destination connection
 * within a project; only ProjectId is tagged for authorization mapping.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class CreateConnectionBatchRequest
{
	[AuthorizationMap(ParameterMap.ProjectId)]
	public Guid ProjectId { get; set; }

	public string BatchName { get; set; }

	public int DestinationConnectionId { get; set; }

	public MigrationItemsBatchType MigrationItemsBatchType { get; set; }

	public int SourceConnectionId { get; set; }

	/// <summary>
	/// Nullable, so a request may leave the phase unset; no validator checks it here.
	/// </summary>
	public MigrationPhase? MigrationPhase { get; set; }
}
