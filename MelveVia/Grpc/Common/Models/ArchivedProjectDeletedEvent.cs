/*
 * Event payload that carries only the identifier of a deleted archived project.
 */
using System;

namespace MelveVia.Grpc.Common.Models
{
    public class ArchivedProjectDeletedEvent
    {
        public ArchivedProjectDeletedEvent()
        {

        }

        public Guid ProjectId { get; set; }
    }
}
