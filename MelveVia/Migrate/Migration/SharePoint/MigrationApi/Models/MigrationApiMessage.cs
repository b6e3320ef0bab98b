/*
 * Models one JSON event line written by the migration service. ParseLogs builds these objects and
 * RouteEvents reads Event, JobId, FileName, Id, Message and ErrorCode from them. Counters and
 * times are nullable, so a field that is missing from the line stays null instead of turning into
 * zero. ToString writes the message back as JSON with null fields left out, which keeps log output
 * short.
 */
using System;
using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models
{
    public class MigrationApiMessage
    {
        private string _id;
        /// <summary>
        /// A null count means the service did not report that counter in this event, not that the
        /// count was zero.
        /// </summary>
        private long? _bytesProcessed;
        private string _correlationId;
        private string _dbId;
        private string _errorCode;
        private string _errorType;
        /// <summary>
        /// When the JSON has no event field, this keeps the enum's default value, and RouteEvents
        /// then takes its default branch.
        /// </summary>
        private MigrationStatus _event;
        private string _farmId;
        private string _fileName;
        private long? _filesCreated;
        /// <summary>
        /// JobId is not nullable, so a line without a job id gets Guid.Empty.
        /// </summary>
        private Guid _jobId;
        private string _lastSpObjectId;
        private string _manifestFileName;
        private string _message;
        private string _migrationDirection;
        private string _migrationType;
        private DateTime? _nextPickupTime;
        private string _objectsProcessed;
        private string _objectsStatsByType;
        private string _serverId;
        private string _siteId;
        private string _subscriptionId;
        /// <summary>
        /// Time is nullable. ParseLogs sorts messages that lack it ahead of every timed message.
        /// </summary>
        private DateTime? _time;
        private int? _totalErrors;
        private string _totalExpectedSpObjects;
        private long? _totalRetryCount;
        private long? _totalWarnings;
        private string _webId;

        public string Id
        {
            get => _id;
            set => _id = value;
        }

        public long? BytesProcessed
        {
            get => _bytesProcessed;
            set => _bytesProcessed = value;
        }

        public string CorrelationId
        {
            get => _correlationId;
            set => _correlationId = value;
        }

        public string DbId
        {
            get => _dbId;
            set => _dbId = value;
        }

        public string ErrorCode
        {
            get => _errorCode;
            set => _errorCode = value;
        }

        public string ErrorType
        {
            get => _errorType;
            set => _errorType = value;
        }

        /// <summary>
        /// StringEnumConverter reads and writes the event by its name. An unknown name throws
        /// JsonSerializationException, which derives from JsonException, so ParseLogs skips that
        /// line.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(Order = -3)]
        public MigrationStatus Event
        {
            get => _event;
            set => _event = value;
        }

        public string FarmId
        {
            get => _farmId;
            set => _farmId = value;
        }

        public string FileName
        {
            get => _fileName;
            set => _fileName = value;
        }

        public long? FilesCreated
        {
            get => _filesCreated;
            set => _filesCreated = value;
        }

        /// <summary>
        /// The Order values make JobId, Event and Time appear first, in that order, ahead of the
        /// properties that have no Order, so logged messages start with those three fields.
        /// </summary>
        [JsonProperty(Order = -4)]
        public Guid JobId
        {
            get => _jobId;
            set => _jobId = value;
        }

        public string LastSpObjectId
        {
            get => _lastSpObjectId;
            set => _lastSpObjectId = value;
        }

        public string ManifestFileName
        {
            get => _manifestFileName;
            set => _manifestFileName = value;
        }

        public string Message
        {
            get => _message;
            set => _message = value;
        }

        public string MigrationDirection
        {
            get => _migrationDirection;
            set => _migrationDirection = value;
        }

        public string MigrationType
        {
            get => _migrationType;
            set => _migrationType = value;
        }

        public DateTime? NextPickupTime
        {
            get => _nextPickupTime;
            set => _nextPickupTime = value;
        }

        public string ObjectsProcessed
        {
            get => _objectsProcessed;
            set => _objectsProcessed = value;
        }

        public string ObjectsStatsByType
        {
            get => _objectsStatsByType;
            set => _objectsStatsByType = value;
        }

        public string ServerId
        {
            get => _serverId;
            set => _serverId = value;
        }

        public string SiteId
        {
            get => _siteId;
            set => _siteId = value;
        }

        public string SubscriptionId
        {
            get => _subscriptionId;
            set => _subscriptionId = value;
        }

        [JsonProperty(Order = -2)]
        public DateTime? Time
        {
            get => _time;
            set => _time = value;
        }

        public int? TotalErrors
        {
            get => _totalErrors;
            set => _totalErrors = value;
        }

        public string TotalExpectedSpObjects
        {
            get => _totalExpectedSpObjects;
            set => _totalExpectedSpObjects = value;
        }

        public long? TotalRetryCount
        {
            get => _totalRetryCount;
            set => _totalRetryCount = value;
        }

        public long? TotalWarnings
        {
            get => _totalWarnings;
            set => _totalWarnings = value;
        }

        public string WebId
        {
            get => _webId;
            set => _webId = value;
        }

        /// <summary>
        /// Null fields are left out, so only the values the service actually sent show up when
        /// RouteEvents logs a message.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
            });
        }
    }
}
