/*
 * Holds two nullable flags for a project-list query, so each can be absent (null) rather than
 * forced to false.
 */
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Request;
using FluentValidation;


namespace MelveVia.Web.API.DTO.Request;

public class GetConnectionsProjectListDataRequest
{
    public bool? IsIncomplete { get; set; }

    public bool? IsArchived { get; set; }
}
