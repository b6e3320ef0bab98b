/*
 * Provides the storage-independent part of a cloud storage backend. Subclasses supply listing,
 * upload, download and deletion, while this code turns users, object types and dates into
 * slash-separated object keys, expands a date range into day, month and year listing prefixes, and
 * converts items to and from JSON metadata streams with Newtonsoft.Json. On import, Init lists
 * every metadata object of the configured types and bulk-inserts the listing into a per-user
 * database. GetCloudStorageObjectFromCache falls back on that database when an object cannot be
 * loaded by name, so Init must run first for the fallback to work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using Microsoft.Extensions.Logging.Abstractions;
using MelveVia.Migrate.Common;
using NLog;
using MelveVia.Migrate.Common.Constant;
namespace MelveVia.Migrate.Migration.Core.Storage
{
    public abstract partial class CloudStorageService(Configuration configuration, bool isExport, int pageSize, UserConfiguration? userConfiguration = null, params StorageObjectType[] objectTypes) : ICloudStorageService
    {
        protected const int MAX_RETRIES = 10;
        protected const string CHILDREN_PROPERTY_NAME = "Children";
        /// <summary>
        /// Throws at construction when no configuration is given, so every member below can use
        /// Configuration without a null check.
        /// </summary>
        protected readonly Configuration Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        protected readonly bool IsExport = isExport;
        protected readonly UserConfiguration? UserConfiguration = userConfiguration;
        protected readonly StorageObjectType[] ObjectTypes = objectTypes;
        protected readonly int PageSize = pageSize;
        protected readonly ICloudStorageCompressor Compressor = new CloudStorageCompressor(configuration);
        protected string _bucketName = null!;
        /// <summary>
        /// Stays null until Init caches an import listing; while it is null,
        /// GetCloudStorageObjectFromCache skips its database fallback.
        /// </summary>
        private IDbAccess? _dbAccess;
        protected readonly string[] TakeoutWantedFileTypes = [ ConstantStrings.FileSuffixes.TGZ, ConstantStrings.FileSuffixes.TarGz];
        protected TimeSpan _retryBackoff = TimeSpan.FromSeconds(1);
        private readonly Encoding _encoding = Encoding.UTF8;
        private static readonly Logger _NLogger = LogManager.GetCurrentClassLogger();

        public abstract string MetaDataPrefix { get; }
        public abstract bool EncryptObjects();
        public abstract string GetCloudStorageContentUrl(string objectName);
        public abstract void UploadObject(CloudStorageContentReference reference, Stream content, bool requireEncryption = false, string? hash = null);
        public abstract void UploadObject(CloudStorageContentReference reference, byte[] content, bool requireEncryption = true);
        public abstract IHashedStream DownloadObject(string objectName, StreamType streamType = StreamType.Memory, string? tempFile = null);
        public abstract byte[] DownloadObjectBytes(string objectName);
        public abstract InternalCloudStorageObject? GetCloudStorageObject(string objectName);
        public abstract IEnumerable<InternalCloudStorageObject> ListObjects(string prefix, bool itemsWithMetadataOnly = true, CancellationToken? cancellationToken = null);
        public abstract void ListObjects(string prefix, Action<List<InternalCloudStorageObject>> action, bool itemsWithMetadataOnly = true, CancellationToken? cancellationToken = null);
        public abstract void PartialMigration(List<string> objectIds, Action<InternalCloudStorageObject> action, Action<Exception, string> exportItemFailureAction);
        public abstract void DeleteObject(string objectName);
        public abstract bool HasItems(string prefix);
        public abstract void ValidateBucketName(string bucketName);
        public abstract bool IsValidFileSize(long fileSize);
        public abstract bool CheckStorageConnection();
        /// <summary>
        /// Does work only for an import service that has a user configuration and at least one
        /// object type other than None; otherwise it returns without doing anything. The cache
        /// database is named after the user's ImportName.
        /// </summary>
        public virtual void Init()
        {
            if (UserConfiguration != null)
            {
                if (Array.Exists(ObjectTypes, c => c != StorageObjectType.None) && IsExport == false)
                {
                    //save the import bucket files.
                    _dbAccess = DbAccessFactory.Create(Configuration, typeof(InternalCloudStorageObject), UserConfiguration.ImportName!, true, false, false);
                    foreach (var type in ObjectTypes.Where(c => c != StorageObjectType.None))
                    {
                        // Zero year, month and day end the key after the object type segment, so
                        // this prefix covers every stored date of that type for the user.
                        var prefix = BuildMetadataObjectName(UserConfiguration.ImportName!, Configuration.ImportDomain!, type, StorageFileObjectType.None, 0, 0, 0);
                        _NLogger.Debug("start caching objects {0}", prefix);
                        // Each batch handed to the callback is converted to dictionaries and
                        // bulk-inserted at once; the trailing true asks ListObjects for
                        // metadata-bearing objects only.
                        ListObjects(prefix, (c) =>
                        {
                            try
                            {
                                var list = new List<Dictionary<string, object>>(c.Count);
                                foreach (var item in c)
                                {
                                    list.Add(item.AsDictionary());
                                }
                                _dbAccess.BulkInsert(list);
                            }
                            catch (Exception ex)
                            {
                                _NLogger.Error(ex, "caching cloud items failed.");
                                // The error is logged here and then propagates out of ListObjects
                                // and Init.
                                throw;
                            }
                        }, true);
                        _NLogger.Debug("stop caching objects {0}", prefix);
                    }
                }
            }
        }

        /// <summary>
        /// Passes a listed batch to the caller's action. Unless itemsWithMetaDataOnly is false, it
        /// first drops objects whose metadata is missing or lacks the MetadataKeyName entry, and
        /// then passes a new list. The action is still called when filtering leaves nothing.
        /// </summary>
        protected void ProcessCloudStorageObjects(Action<List<InternalCloudStorageObject>> action, List<InternalCloudStorageObject> cloudStorageObjects, bool itemsWithMetaDataOnly = true)
        {
            if (itemsWithMetaDataOnly)
            {
                // Filter only the objects that have a value for MetaDataKeyName              
                var objects = cloudStorageObjects.Where(c => c.Metadata != null && c.Metadata.ContainsKey(ConstantStrings.MetadataKeyName)).ToList();
                _NLogger.Debug("processing {0} of {1} metadata items ", objects.Count, cloudStorageObjects.Count);
                action(objects);
            }
            else
            {
                action(cloudStorageObjects);
            }
        }

        /// <summary>
        /// Creates the stream that a download is written into, together with a flag that is true
        /// only for StreamType.File. File and every type other than Memory are backed by a
        /// temporary file. When tempFile is null or empty, that file is named with a fresh GUID
        /// under the application's temp folder. All three wrappers take the hash types for the
        /// migration platform and the import.
        /// </summary>
        protected (IHashedStream, bool) CreateStream(StreamType streamType, string? tempFile = null)
        {
            switch (streamType)
            {
                case StreamType.File:
                    if (string.IsNullOrEmpty(tempFile))
                    {
                        tempFile = Configuration.StorageContext.GetTempFolder(Configuration.ApplicationName) + Guid.NewGuid().ToString();
                    }
                    return (new HashedRfc822CryptoStreamWrapper(tempFile!, FileHashUtils.GetType(Configuration.MigrationPlatform), FileHashUtils.GetImportType(Configuration), true), true);
                case StreamType.Memory:
                    return (new HashedMemoryStreamWrapper(FileHashUtils.GetType(Configuration.MigrationPlatform), FileHashUtils.GetImportType(Configuration)), false);
                default:
                    if (string.IsNullOrEmpty(tempFile))
                    {
                        tempFile = Configuration.StorageContext.GetTempFolder(Configuration.ApplicationName) + Guid.NewGuid().ToString();
                    }
                    return (new HashedResettableCryptoStreamWrapper(tempFile!, FileHashUtils.GetType(Configuration.MigrationPlatform), FileHashUtils.GetImportType(Configuration)), false);
            }
        }

        /// <summary>
        /// Idempotent: a name that already starts with MetaDataPrefix is returned unchanged, so
        /// applying this twice never doubles the prefix. Empty names are rejected.
        /// </summary>
        protected string AddMetaDataKeyNamePrefix(string name)
        {
            ThrowIf.Argument.IsEmpty(name);
            return name.StartsWith(MetaDataPrefix) ? name : MetaDataPrefix + name;
        }

        /// <summary>
        /// Only names that start with the prefix are changed, but Replace then removes every
        /// occurrence of MetaDataPrefix in the name, not just the leading one.
        /// </summary>
        protected string StripMetaDataKeyNamePrefix(string name)
        {
            ThrowIf.Argument.IsEmpty(name);
            return name.StartsWith(MetaDataPrefix) ? name.Replace(MetaDataPrefix, string.Empty) : name;
        }

        /// <summary>
        /// Builds the full key of one metadata object: the user, type and date folder from the
        /// private overload, followed by a file name derived from id. The date is converted to UTC
        /// first, so a local time near midnight may land in a different day's folder. Without a
        /// date, the file sits directly under the type folder. An empty user, domain or id, or
        /// objectType None, throws.
        /// </summary>
        public string BuildMetadataObjectName(string userId, string domainName, StorageObjectType objectType, DateTime? date, string id, StorageFileObjectType fileObjectType = StorageFileObjectType.None)
        {
            ThrowIf.Argument.IsEmpty(userId);
            ThrowIf.Argument.IsEmpty(domainName);
            if (objectType == StorageObjectType.None)
            {
                throw new ArgumentException("StorageObjectType can not be null when building metadata file name");
            }
            ThrowIf.Argument.IsEmpty(id);
            var year = 0;
            var month = 0;
            var day = 0;
            if (date.HasValue)
            {
                var value = ToUtc(date.Value);
                year = value.Year;
                month = value.Month;
                day = value.Day;
            }

            var fileName = BuildMetadataObjectName(userId, domainName, objectType, fileObjectType, year, month, day);

            // Google Spaces items get a folder per id. During an initial backup, each call
            // produces a new file name stamped with the current UTC time to the millisecond.
            // Otherwise one fixed, lowercased Edited file name is returned, so repeated calls for
            // the same id give the same key.
            if (objectType == StorageObjectType.GoogleSpaces)
            {
                if (Configuration.IsInitialBackup)
                {
                    fileName += $"{id}/{ConstantStrings.FileSuffixes.Edited}/" +
                                $"{DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff")}{ConstantStrings.FileSuffixes.Json}";
                }
                else
                {
                    fileName += id + "/" + ConstantStrings.FileSuffixes.Edited.ToLowerInvariant() + ConstantStrings.FileSuffixes.Json;
                }
            }
            else
            {
                fileName += id + ConstantStrings.FileSuffixes.Json;
            }

            return fileName;
        }

        /// <summary>
        /// The key depends only on the SHA-256 hash of id, so the same id always maps to the same
        /// content object and the raw id never appears in the key.
        /// </summary>
        public string BuildContentObjectName(string id)
        {
            return ConstantStrings.CONTENTS + StringUtil.ByteArrayToString(StringUtil.SHA256(id));
        }

        public string BuildUserObjectName(string userId, string domainName)
        {
            ThrowIf.Argument.IsEmpty(userId);
            ThrowIf.Argument.IsEmpty(domainName);

            var sourceDomain = StringUtil.GetEmailDomainPart(userId, out var isEmail);
            if (!isEmail || !sourceDomain.Equals(domainName, StringComparison.OrdinalIgnoreCase))
            {
                userId = userId + ConstantStrings.At + domainName;               
            }
            return ConstantStrings.USERS + userId;
        }

        /// <summary>
        /// Expands a date range into listing prefixes. Whole months and whole years become one
        /// prefix each, and only partial months are expanded day by day. Without both dates, a
        /// single prefix covering the whole object type is returned, or the whole user folder when
        /// objectType is None. A toDate before fromDate matches no branch and yields an empty list.
        /// </summary>
        public List<string> BuildMetadataListPrefixes(string userId, string domainName,
            StorageObjectType objectType = StorageObjectType.None,
            DateTime? fromDate = null,
            DateTime? toDate = null, StorageFileObjectType fileObjectType = StorageFileObjectType.None)
        {
            ThrowIf.Argument.IsEmpty(userId);
            ThrowIf.Argument.IsEmpty(domainName);
            var list = new List<string>();
            if (fromDate.HasValue && toDate.HasValue)
            {
                var from = ToUtc(fromDate.Value.Date).Date;
                // The last tick of toDate's day is converted before truncating, so the end day is
                // the UTC day that the end of toDate falls in.
                var to = ToUtc(toDate.Value.Date.AddDays(1).AddTicks(-1)).Date;

                var isSameDay = (to - from).Days == 0;
                // Calendar-month distance: 2023-11-20 to 2024-01-05 gives deltaM 2 and deltaY 1.
                var deltaM = (to.Year - from.Year) * 12 + to.Month - from.Month;
                var deltaY = to.Year - from.Year;
                if (isSameDay)
                {
                    var day = BuildMetadataObjectName(userId, domainName, objectType, fileObjectType, from.Year, from.Month, from.Day);
                    list.Add(day);
                }
                //same or consecutive month and no difference in year
                else if (deltaY == 0 && (deltaM == 0 || deltaM == 1) && (to - from).Days > 0)
                {
                    list.AddRange(Build(userId, domainName, objectType, from, to, fileObjectType));
                }
                else if (deltaY == 0 && deltaM > 1)
                {
                    var firstMonth = GetFirstMonth(userId, domainName, objectType, from, fileObjectType);
                    var lastMonth = GetLastMonth(userId, domainName, objectType, to, fileObjectType);

                    var currentMonth = GetCurrentMonthStart(from, firstMonth);
                    var toMonth = GetCurrentMonthEnd(to, lastMonth);

                    var middle = GetMonths(userId, domainName, objectType, currentMonth, toMonth, fileObjectType);

                    list.AddRange(firstMonth);
                    list.AddRange(middle);
                    list.AddRange(lastMonth);
                }
                else if (deltaY > 0)
                {
                    var firstMonth = GetFirstMonth(userId, domainName, objectType, from, fileObjectType);
                    var lastMonth = GetLastMonth(userId, domainName, objectType, to, fileObjectType);

                    var currentMonth = GetCurrentMonthStart(from, firstMonth);
                    var toMonth = GetCurrentMonthEnd(to, lastMonth);

                    var years = new List<string>();
                    var months = new List<string>();
                    var days = new List<string>();
                    if (deltaY == 1)
                    {
                        years = GetMonths(userId, domainName, objectType, currentMonth, toMonth, fileObjectType);
                    }
                    else
                    {
                        var fromMiddle = new DateTime(currentMonth.Year + 1, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        years.AddRange(GetMonths(userId, domainName, objectType, currentMonth, fromMiddle, fileObjectType));

                        var toMiddle = new DateTime(toMonth.Year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        months.AddRange(GetMonths(userId, domainName, objectType, toMiddle, toMonth, fileObjectType));

                        var current = fromMiddle;
                        while (current < toMiddle)
                        {
                            // Month and day 0 end the key at the year segment, so one prefix
                            // covers a whole year.
                            var date = BuildMetadataObjectName(userId, domainName, objectType, fileObjectType, current.Year, 0, 0);
                            days.Add(date);
                            current = current.AddYears(1);
                        }
                    }

                    list.AddRange(firstMonth);
                    list.AddRange(years);
                    list.AddRange(days);
                    list.AddRange(months);
                    list.AddRange(lastMonth);
                }
            }
            else
            {
                var user = BuildMetadataObjectName(userId, domainName, objectType, fileObjectType, 0, 0, 0);
                list.Add(user);
            }

            return list;
        }

        /// <summary>
        /// Gives the exclusive end bound for GetMonths. When the last month is partial and listed
        /// day by day, the bound is the 1st of that month, so the month is not listed twice.
        /// Otherwise the bound is to itself, the month's last day, so the loop still includes that
        /// month.
        /// </summary>
        private DateTime GetCurrentMonthEnd(DateTime month, List<string> lastMonth)
        {
            var toMonth = month;
            if (lastMonth.Any())
            {
                toMonth = new DateTime(month.Year, month.Month, 1, 0, 0, 0, DateTimeKind.Utc);
            }
            return toMonth;
        }

        /// <summary>
        /// Gives the start for GetMonths. When the first month was listed day by day, this is the
        /// 1st of the next month. Otherwise it is from itself, which is then already the 1st.
        /// </summary>
        private DateTime GetCurrentMonthStart(DateTime month, List<string> firstMonth)
        {
            var currentMonth = month;
            if (firstMonth.Any())
            {
                var startOfMonth = month.AddMonths(1);
                currentMonth = new DateTime(startOfMonth.Year, startOfMonth.Month, 1, 0, 0, 0, DateTimeKind.Utc);
            }
            return currentMonth;
        }

        /// <summary>
        /// Lists days 1 through date of date's month. When date is the month's last day it lists
        /// nothing, because that month is then covered by a month prefix.
        /// </summary>
        private List<string> GetLastMonth(string userId, string domainName, StorageObjectType objectType, DateTime date, StorageFileObjectType fileObjectType)
        {
            var lastMonth = new List<string>();
            var dayInMonth = DateTime.DaysInMonth(date.Year, date.Month);
            var lastMonthDate = new DateTime(date.Year, date.Month, 1, 0, 0, 0, DateTimeKind.Utc);
            if (date.Day < dayInMonth)
            {
                lastMonth.AddRange(Build(userId, domainName, objectType, lastMonthDate, date, fileObjectType));
            }
            return lastMonth;
        }

        /// <summary>
        /// Lists the days from date through the month's end, or nothing when date is the 1st.
        /// </summary>
        private List<string> GetFirstMonth(string userId, string domainName, StorageObjectType objectType, DateTime date, StorageFileObjectType fileObjectType)
        {
            var firstMonth = new List<string>();
            if (date.Day != 1)
            {
                var dayInMonth = DateTime.DaysInMonth(date.Year, date.Month);
                var firstMonthDate = new DateTime(date.Year, date.Month, dayInMonth, 0, 0, 0, DateTimeKind.Utc);
                firstMonth.AddRange(Build(userId, domainName, objectType, date, firstMonthDate, fileObjectType));
            }
            return firstMonth;
        }

        /// <summary>
        /// Produces one month prefix per month, with from inclusive and to exclusive, stepping by
        /// calendar month; the result is empty when from is not before to.
        /// </summary>
        private List<string> GetMonths(string userId, string domainName, StorageObjectType objectType, DateTime from, DateTime to, StorageFileObjectType fileObjectType)
        {
            var list = new List<string>();
            for (var month = from; month < to; month = month.AddMonths(1))
            {
                var totalMonth = BuildMetadataObjectName(userId, domainName, objectType, fileObjectType, month.Year, month.Month, 0);
                list.Add(totalMonth);
            }
            return list;
        }

        /// <summary>
        /// Produces one day prefix per day, with both ends inclusive.
        /// </summary>
        private List<string> Build(string userId, string domainName, StorageObjectType objectType, DateTime from, DateTime to, StorageFileObjectType fileObjectType)
        {
            var list = new List<string>();
            for (var day = from; day <= to; day = day.AddDays(1))
            {
                var objectName = BuildMetadataObjectName(userId, domainName, objectType, fileObjectType, day.Year, day.Month, day.Day);
                list.Add(objectName);
            }
            return list;
        }

        /// <summary>
        /// Builds the folder part of a key: the users segment, the user's name part joined to
        /// domainName (any domain already in userId is replaced), the object type, the optional
        /// file type, then the date parts. A date part is written only when it and every larger
        /// part are positive, and numbers are not padded: 2023, 6, 0 ends in 2023/6/. An empty
        /// userId gives an empty string.
        /// </summary>
        private string BuildMetadataObjectName(string userId, string domainName, StorageObjectType objectType, StorageFileObjectType fileObjectType, int year, int month, int day)
        {
            var sbK = new StringBuilder();
            if (!string.IsNullOrEmpty(userId))
            {
                var userAddress = StringUtil.GetEmailNamePart(userId) + ConstantStrings.At + domainName;

                sbK.AppendFormat("{0}/{1}/", ConstantStrings.USERS, userAddress);
                if (objectType != StorageObjectType.None)
                {
                    // The member's own name: its other spellings (Mailbox for Mail) share the
                    // value, and ToString may give any of them.
                    sbK.AppendFormat("{0}/", objectType.GetDescription());
                    if (fileObjectType != StorageFileObjectType.None)
                    {
                        // The file type is written with the enum's ToString, unlike the object
                        // type's description above.
                        sbK.AppendFormat("{0}/", fileObjectType);
                    }
                    if (year > 0)
                    {
                        sbK.AppendFormat("{0}/", year);
                        if (month > 0)
                        {
                            sbK.AppendFormat("{0}/", month);
                            if (day > 0)
                            {
                                sbK.AppendFormat("{0}/", day);
                            }
                        }
                    }
                }
            }

            return sbK.ToString();

        }

        /// <summary>
        /// Export services address the export domain and import services the import domain;
        /// GetAllUsers filters users by it.
        /// </summary>
        public string CloudStorageDomain => IsExport ? Configuration.ExportDomain! : Configuration.ImportDomain!;
        /// <summary>
        /// Tries to load the object by name first. Only when that fails and an originalId is given
        /// does it query Init's cache by ID. It requires a UserConfiguration, and returns null when
        /// neither lookup finds the object or no cache was built.
        /// </summary>
        public InternalCloudStorageObject? GetCloudStorageObjectFromCache(string objectName, string? originalId = null)
        {
            ThrowIf.Argument.IsEmpty(objectName);
            var storageObject = new InternalCloudStorageObject(Configuration, UserConfiguration!.ImportName!);
            if (storageObject.Load(objectName))
            {
                return storageObject;
            }
            if (!string.IsNullOrEmpty(originalId) && _dbAccess != null)
            {
                return _dbAccess.GetObjects<InternalCloudStorageObject>(new Dictionary<string, object>() { { ConstantStrings.ID , originalId } }, null).FirstOrDefault();
            }

            return default;
        }

        /// <summary>
        /// Serializes item into a UTF-8 JSON stream positioned at its start, omitting null
        /// properties. The caller owns and disposes the returned MemoryStream. Serialization errors
        /// are logged with the type name and rethrown.
        /// </summary>
        public Stream GenerateJsonMetaDataStream<T>(T item, Newtonsoft.Json.Formatting formatting = Newtonsoft.Json.Formatting.Indented, Newtonsoft.Json.Serialization.DefaultContractResolver? contractResolver = null)
        {
            ThrowIf.Argument.IsNull(item);
            ThrowIf.Argument.IsNull(formatting);
            try
            {
                var option = new Newtonsoft.Json.JsonSerializerSettings()
                {
                    NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                };

                if (contractResolver != null)
                {
                    option.ContractResolver = contractResolver;
                }

                // The or-pattern covers both types: in deprovisioning mode, appointment and
                // calendar dates are written as UTC.
                if (Configuration.IsDeprovisioningMode && item is InternalAppointment or InternalCalendar)
                {
                    option.DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.Utc;
                }
                var serialize = Newtonsoft.Json.JsonConvert.SerializeObject(item, formatting, option); ;

                return new MemoryStream(_encoding.GetBytes(serialize));
            }
            catch (Exception ex)
            {
                _NLogger.Error(ex, "Failed to serialize json meta data for object type {0}", typeof(T).FullName);
                throw;
            }
        }

        /// <summary>
        /// Builds the user list from objects under the users prefix. An object is kept only when
        /// the last segment of its id ends in the at sign plus CloudStorageDomain and
        /// GetUserMetadata returns data for it. Both ExportName and ImportName are taken from the
        /// stored ImportName.
        /// </summary>
        public List<UserConfiguration> GetAllUsers(CancellationToken? cancellationToken = null)
        {
            var users = new List<UserConfiguration>();
            foreach (var item in ListObjects(ConstantStrings.USERS, true))
            {
                var segments = item.Id!.Split('/');
                var userId = segments.LastOrDefault();
                // An id ending in a slash has an empty last segment and is skipped.
                if (!string.IsNullOrEmpty(userId) && userId.EndsWith(ConstantStrings.At + CloudStorageDomain))
                {
                    var jw = GetUserMetadata(userId);
                    if (jw != null)
                    {
                        var uc = new UserConfiguration(Configuration)
                        {
                            ExportName = jw.ImportName,
                            ImportName = jw.ImportName,
                            GivenName = jw.GivenName,
                            FamilyName = jw.FamilyName,
                            DocumentsPath = jw.DocumentsPath,
                            ObjectType = UserType.User,
                            ExportObjectType = UserType.User,
                            ProcessDocuments = true
                        };
                        users.Add(uc);
                    }
                }
            }
            return users;
        }

        /// <summary>
        /// Rebuilds an item from JSON metadata; the stream is rewound when seekable and left open,
        /// and an empty stream gives null. The instance is created first, with the configuration
        /// and userId for the types that take them, and is then populated from the JSON. Properties
        /// missing from the JSON therefore keep their constructor values, and unknown members are
        /// ignored. Failures are logged and rethrown.
        /// </summary>
        public T? CreateInternalObjectFromJsonMetaDataStream<T>(Stream stream, string userId)
        {
            ThrowIf.Argument.IsNull(stream);
            ThrowIf.Argument.IsEmpty(userId);
            T? result = default;
            var type = typeof(T);
            try
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings()
                {
                    NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                    MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore,
                    ContractResolver = new IgnoreUserIdContractResolver() // Ignore the UserId property when deserializing 
                };

                if (stream.CanSeek)
                {
                    stream.Seek(0, SeekOrigin.Begin);
                }
                using var sr = new StreamReader(stream, _encoding, true, 1024, true);
                var meta = sr.ReadToEnd();
                if (!string.IsNullOrEmpty(meta))
                {
                    if (type == typeof(InternalDocument))
                    {
                        // Documents take a third constructor argument, which is passed as null.
                        result = (T?)Activator.CreateInstance(type, Configuration, userId, null);
                    }
                    else if (type == typeof(InternalTask))
                    {
                        var task = Newtonsoft.Json.Linq.JObject.Parse(meta);
                        task.Remove(ConstantStrings.ITEMS); // Remove the Items property to avoid deserialization issues  
                        meta = task.ToString();
                        result = (T?)Activator.CreateInstance(type, Configuration, userId);
                    }
                    else if (type == typeof(CloudStorageMailMetadata))
                    {
                        // Mail metadata is built with its parameterless constructor, so the
                        // configuration and userId are not applied to it.
                        result = (T?)Activator.CreateInstance(type);
                    }
                    else
                    {
                        result = (T?)Activator.CreateInstance(type, Configuration, userId);
                    }
                    Newtonsoft.Json.JsonConvert.PopulateObject(meta, result!, settings);
                }
            }
            catch (Exception ex)
            {
                _NLogger.Error(ex, "Failed to deserialize json meta data for object type {0}", type.FullName);
                throw;
            }
            return result;
        }

        /// <summary>
        /// The previous location must be copied before OriginalLocation is replaced, or it would be
        /// lost.
        /// </summary>
        public void SetDocumentLocationProperties(InternalDocument document)
        {
            ThrowIf.Argument.IsNull(document);
            document.CloudStorageOriginalLocation = document.OriginalLocation; // Keep the original location for reference  
            document.OriginalLocation = Guid.NewGuid().ToString(); // randomize the location if re importing. prevents overwriting the document in the cloud storage    
        }

        /// <summary>
        /// Works like CreateInternalObjectFromJsonMetaDataStream, but creates T with its
        /// parameterless constructor and without the UserId resolver. An empty stream gives null,
        /// and errors are logged and rethrown.
        /// </summary>
        private T? GetUserToExport<T>(Stream stream)
        {
            ThrowIf.Argument.IsNull(stream);
            T? result = default;
            try
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings()
                {
                    NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                    MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore
                };

                if (stream.CanSeek)
                {
                    stream.Seek(0, SeekOrigin.Begin);
                }
                using var sr = new StreamReader(stream, _encoding, true, 1024, true);
                var meta = sr.ReadToEnd();
                if (!string.IsNullOrEmpty(meta))
                {
                    result = (T?)Activator.CreateInstance(typeof(T));
                    Newtonsoft.Json.JsonConvert.PopulateObject(meta, result!, settings);
                }
            }
            catch (Exception ex)
            {
                _NLogger.Error(ex, "Failed to deserialize json meta data for object type {0}", typeof(T).FullName);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Utc values pass through unchanged; Local and Unspecified values go through
        /// ToUniversalTime, which treats Unspecified as local time.
        /// </summary>
        private DateTime ToUtc(DateTime date)
        {
            return date.Kind != DateTimeKind.Utc ? date.ToUniversalTime() : date;
        }
    }
}
