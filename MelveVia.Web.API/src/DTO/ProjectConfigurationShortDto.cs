using ObbeNo.Common.Models;
using Json = ObbeNo.Domain.Json;

namespace MelveVia.Web.API.DTO
{
    using ObbeNo.Common.Models;
    using ObbeNo.Domain.Json;
    using System;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Migration Configuration DTO.
    /// </summary>
    public class ProjectConfigurationShortDto
    {
        /// <summary>
        /// Kept as compact list entries for configurations, unlike the other DTOs here.
        /// </summary>
        private Guid id;
        /// <summary>
        /// Unlike the other string fields in these DTOs, this starts as null, so Name is null until
        /// set.
        /// </summary>
        private string name;
        private int archive;
        /// <summary>
        /// InProgress, InQueue and Scheduled are separate flags; this type does not stop more than
        /// one being true.
        /// </summary>
        private bool inProgress;
        private bool inQueue;
        private bool scheduled;
        private ConfigurationType configurationType;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectConfigurationShortDto"/> class.
        /// </summary>
        public ProjectConfigurationShortDto()
        {
        }

        /// <summary>
        /// Gets or sets id.
        /// </summary>
        public Guid Id
        {
            get => id;
            set => id = value;
        }

        /// <summary>
        /// Gets or sets name.
        /// </summary>
        [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
        public string Name
        {
            get => name;
            set => name = value;
        }

        /// <summary>
        /// Gets or sets archive.
        /// </summary>
        public int Archive
        {
            get => archive;
            set => archive = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether in progress.
        /// </summary>
        public bool InProgress
        {
            get => inProgress;
            set => inProgress = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether in queue.
        /// </summary>
        public bool InQueue
        {
            get => inQueue;
            set => inQueue = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether scheduled.
        /// </summary>
        public bool Scheduled
        {
            get => scheduled;
            set => scheduled = value;
        }

        /// <summary>
        /// Gets or sets configuration type.
        /// </summary>
        public ConfigurationType ConfigurationType
        {
            get => configurationType;
            set => configurationType = value;
        }
    }
}
