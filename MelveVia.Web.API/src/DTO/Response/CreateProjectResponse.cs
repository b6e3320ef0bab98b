/*
 * Returns a newly created project's id and name, its creation time and creator, and its archived
 * and incomplete flags; either connection id may be null.
 */
using System;

namespace MelveVia.Web.API.DTO.Response
{
	public class CreateProjectResponse
	{
		public string ProjectId { get; set; }
		public string Name { get; set; }

		public DateTime CreatedOn { get; set; }
		public string CreatedBy { get; set; }
		public bool IsArchived { get; set; }
		public bool IsIncomplete { get; set; }
		public int? SourceConnectionId { get; set; }
		public int? DestinationConnectionId { get; set; }
	}
}
