/*
 * Carries the status of one migration service as plain read/write properties, with no checks and
 * no logic between them. The string fields start empty, so a new instance holds "" rather than
 * null for ServiceId and Version until a caller sets them.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Text.Json.Serialization;

namespace MelveVia.Web.API.DTO
{
    public class MigrationServiceDto
    {
        private bool isPrimary;
        private MigrationServiceState state;
        private DateTime updatedOn;
        private bool offline;
        private bool requiresUpgrade;
        private string serviceId = string.Empty;
        private string version = string.Empty;

        public MigrationServiceDto()
        {
        }

        public bool IsPrimary
        {
            get => isPrimary;
            set => isPrimary = value;
        }

        public string ServiceId
        {
            get => serviceId;
            set => serviceId = value;
        }

        /// <summary>
        /// The converter writes State as the enum member's name rather than its number, so renaming
        /// a member of MigrationServiceState changes the JSON text that clients receive.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public MigrationServiceState State
        {
            get => state;
            set => state = value;
        }

        public string Version
        {
            get => version;
            set => version = value;
        }

        public DateTime UpdatedOn
        {
            get => updatedOn;
            set => updatedOn = value;
        }

        public bool Offline
        {
            get => offline;
            set => offline = value;
        }

        public bool RequiresUpgrade
        {
            get => requiresUpgrade;
            set => requiresUpgrade = value;
        }
    }
}
