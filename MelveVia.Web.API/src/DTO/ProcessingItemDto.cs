/*
 * Records one item in progress: a string id, a start time and a count of active workers.
 */
using System;

namespace MelveVia.Web.API.DTO
{
    public class ProcessingItemDto
    {
        /// <summary>
        /// The name says UTC, but the setter keeps any DateTime as given and does not convert or
        /// check its Kind.
        /// </summary>
        private DateTime startTimeUtc;
        private int activeProcessWorkers;
        private string id = string.Empty;

        public ProcessingItemDto()
        {
        }

        public string Id
        {
            get => id;
            set => id = value;
        }

        public DateTime StartTimeUtc
        {
            get => startTimeUtc;
            set => startTimeUtc = value;
        }

        public int ActiveProcessWorkers
        {
            get => activeProcessWorkers;
            set => activeProcessWorkers = value;
        }
    }
}
