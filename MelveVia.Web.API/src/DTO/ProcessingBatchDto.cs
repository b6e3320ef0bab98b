/*
 * Describes one batch being processed: its id, batch and project names, source and destination
 * connections, and the list of items in progress. The nested objects and the list are created at
 * construction, so callers can read into them without null checks until a setter assigns null.
 */
using MelveVia.Web.API.DTO.Response;
using System;
using System.Collections.Generic;

namespace MelveVia.Web.API.DTO
{
    public class ProcessingBatchDto
    {
        /// <summary>
        /// The id stays Guid.Empty until it is set.
        /// </summary>
        private Guid id;
        private string name = string.Empty;
        private string projectName = string.Empty;
        private ConnectionDto sourceConnection = new();
        private ConnectionDto destConnection = new();
        /// <summary>
        /// The getter returns this same list, so adding items through ProcessingItems changes the
        /// batch directly.
        /// </summary>
        private List<ProcessingItemDto> processingItems = new();

        public ProcessingBatchDto()
        {
        }

        public Guid Id
        {
            get => id;
            set => id = value;
        }

        public string Name
        {
            get => name;
            set => name = value;
        }

        public string ProjectName
        {
            get => projectName;
            set => projectName = value;
        }

        public ConnectionDto SourceConnection
        {
            get => sourceConnection;
            set => sourceConnection = value;
        }

        public ConnectionDto DestConnection
        {
            get => destConnection;
            set => destConnection = value;
        }

        public List<ProcessingItemDto> ProcessingItems
        {
            get => processingItems;
            set => processingItems = value;
        }
    }
}
