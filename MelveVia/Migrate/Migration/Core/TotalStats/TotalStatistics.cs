/*
 * Keeps per-item-kind export and import counters for a migration, tallied as success or failure,
 * and derives grand totals and percentage strings from them. Each int counter carries a
 * StatisticsCounter attribute naming its direction and result, and the Total* properties find
 * matching counters by reflection at read time instead of storing sums. The percentage properties
 * are built on those totals, so every read of a summary re-scans and re-adds the counters. The
 * summaries are marked JsonIgnore, so Newtonsoft.Json output holds only the stored counters, sizes
 * and Id, and derived values are recomputed after loading.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Attributes;
using MelveVia.Migrate.Migration.Core.Enums;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Reflection;

namespace MelveVia.Migrate.Migration.Core.TotalStats
{
    /// <summary>
    /// Counters are plain settable properties with no locking, so callers update them directly, and
    /// concurrent increments from several threads are not coordinated here.
    /// </summary>
    public class TotalStatistics
    {
        /// <summary>
        /// Only LinkParserStats gets an initial object; every counter starts at zero and Id at
        /// null.
        /// </summary>
        public TotalStatistics() { }

        [PrimaryKey(true, false, false)]
        public string Id { get; set; }

        /// <summary>
        /// Each item kind has four int counters: export success, export failure, import success and
        /// import failure. A new counter is included in the totals only if it is a public instance
        /// property with a matching StatisticsCounter attribute, and it must be an int, because
        /// TryGetIntValue rejects any other type.
        /// </summary>
        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Success)]
        public int AppointmentExportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Failure)]
        public int AppointmentExportFailure { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Success)]
        public int AppointmentImportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Failure)]
        public int AppointmentImportFailure { get; set; }

        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Success)]
        public int ChatMessageExportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Failure)]
        public int ChatMessageExportFailure { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Success)]
        public int ChatMessageImportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Failure)]
        public int ChatMessageImportFailure { get; set; }

        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Success)]
        public int ChatAttachmentExportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Failure)]
        public int ChatAttachmentExportFailure { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Success)]
        public int ChatAttachmentImportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Failure)]
        public int ChatAttachmentImportFailure { get; set; }

        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Success)]
        public int ContactExportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Failure)]
        public int ContactExportFailure { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Success)]
        public int ContactImportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Failure)]
        public int ContactImportFailure { get; set; }

        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Success)]
        public int DocumentExportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Failure)]
        public int DocumentExportFailure { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Success)]
        public int DocumentImportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Failure)]
        public int DocumentImportFailure { get; set; }

        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Success)]
        public int DocumentFolderExportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Failure)]
        public int DocumentFolderExportFailure { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Success)]
        public int DocumentFolderImportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Failure)]
        public int DocumentFolderImportFailure { get; set; }

        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Success)]
        public int LinkParserExportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Failure)]
        public int LinkParserExportFailure { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Success)]
        public int LinkParserImportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Failure)]
        public int LinkParserImportFailure { get; set; }

        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Success)]
        public int EmailExportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Failure)]
        public int EmailExportFailure { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Success)]
        public int EmailImportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Failure)]
        public int EmailImportFailure { get; set; }

        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Success)]
        public int FolderExportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Failure)]
        public int FolderExportFailure { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Success)]
        public int FolderImportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Failure)]
        public int FolderImportFailure { get; set; }

        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Success)]
        public int GroupExportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Failure)]
        public int GroupExportFailure { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Success)]
        public int GroupImportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Failure)]
        public int GroupImportFailure { get; set; }

        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Success)]
        public int GroupMemberExportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Failure)]
        public int GroupMemberExportFailure { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Success)]
        public int GroupMemberImportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Failure)]
        public int GroupMemberImportFailure { get; set; }

        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Success)]
        public int NoteExportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Failure)]
        public int NoteExportFailure { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Success)]
        public int NoteImportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Failure)]
        public int NoteImportFailure { get; set; }

        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Success)]
        public int OtherExportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Failure)]
        public int OtherExportFailure { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Success)]
        public int OtherImportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Failure)]
        public int OtherImportFailure { get; set; }

        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Success)]
        public int SiteMetadataExportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Failure)]
        public int SiteMetadataExportFailure { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Success)]
        public int SiteMetadataImportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Failure)]
        public int SiteMetadataImportFailure { get; set; }

        /// <summary>
        /// The two byte-size counters are Int64 and use the bool form of the attribute rather than
        /// a direction/result pair.
        /// </summary>
        [StatisticsCounter(true)]
        public Int64 SizeExported { get; set; }
        [StatisticsCounter(true)]
        public Int64 SizeImported { get; set; }

        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Success)]
        public int TaskExportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Export, StatisticsCounterResult.Failure)]
        public int TaskExportFailure { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Success)]
        public int TaskImportSuccess { get; set; }
        [StatisticsCounter(StatisticsCounterType.Import, StatisticsCounterResult.Failure)]
        public int TaskImportFailure { get; set; }

        /// <summary>
        /// JsonIgnore keeps this nested object out of the serialized form, so after deserialization
        /// it holds a fresh empty instance from the initializer unless it is assigned again.
        /// </summary>
        [JsonIgnore]
        public LinkParserStatistics LinkParserStats { get; set; } = new LinkParserStatistics();

        #region Summarises
        /// <summary>
        /// The total is success plus failure, so success and failure percentages for one direction
        /// always add up to the whole, apart from rounding. Example: 3 successes and 1 failure give
        /// 3/4 = 0.75, shown as "75%". One read evaluates TotalExportSuccess twice and
        /// TotalExportFailure once, which means three reflection scans.
        /// </summary>
        [NotPersistable]
        [JsonIgnore]
        public string ExportSuccessPercentage => GetPercentage(TotalExportSuccess + TotalExportFailure, TotalExportSuccess);

        [NotPersistable]
        [JsonIgnore]
        public string ExportFailurePercentage => GetPercentage(TotalExportSuccess + TotalExportFailure, TotalExportFailure);

        [NotPersistable]
        [JsonIgnore]
        public string ImportSuccessPercentage => GetPercentage(TotalImportSuccess + TotalImportFailure, TotalImportSuccess);

        [NotPersistable]
        [JsonIgnore]
        public string ImportFailurePercentage => GetPercentage(TotalImportSuccess + TotalImportFailure, TotalImportFailure);
        #endregion

        /// <summary>
        /// Takes the total as count and the part as value, and returns their ratio formatted as a
        /// percentage string.
        /// </summary>
        private string GetPercentage(long count, long value)
        {
            double percentage = 0.0;
            // A zero total, such as a run with nothing exported yet, skips the division and yields
            // "0%" instead of NaN.
            if (count > 0)
            {
                // Casting count to double forces floating-point division; two longs would use
                // integer division and give 0 for any part smaller than the whole.
                percentage = value / (double)count;
            }

            // The "%" specifier multiplies by 100, and "0.##" keeps at most two decimals, dropping
            // trailing zeros: 1/3 becomes "33.33%" and 0.5 becomes "50%". No culture is passed, so
            // the current culture sets the decimal separator and the percent-sign layout.
            return percentage.ToString("0.##%");
        }

        /// <summary>
        /// These totals are long, so adding many int counters cannot overflow the sum even when a
        /// single counter is near int.MaxValue.
        /// </summary>
        [NotPersistable]
        [JsonIgnore]
        public long TotalExportSuccess => SumByAttribute(StatisticsCounterType.Export, StatisticsCounterResult.Success);

        [NotPersistable]
        [JsonIgnore]
        public long TotalExportFailure => SumByAttribute(StatisticsCounterType.Export, StatisticsCounterResult.Failure);

        [NotPersistable]
        [JsonIgnore]
        public long TotalImportSuccess => SumByAttribute(StatisticsCounterType.Import, StatisticsCounterResult.Success);

        [NotPersistable]
        [JsonIgnore]
        public long TotalImportFailure => SumByAttribute(StatisticsCounterType.Import, StatisticsCounterResult.Failure);

        /// <summary>
        /// Scans every public instance property of TotalStatistics and keeps those whose
        /// StatisticsCounter attribute matches both the direction and the result. It then adds up
        /// their values for this instance. Because the filter uses typeof(TotalStatistics) and not
        /// GetType(), properties declared only in a derived class are not counted.
        /// </summary>
        private long SumByAttribute(StatisticsCounterType counterType, StatisticsCounterResult counterResult)
        {
            // The Total* and percentage properties are public too, but they carry no
            // StatisticsCounter attribute, so the null check drops them. If one of them were
            // tagged, reading it would call SumByAttribute again from inside this scan.
            var properties = typeof(TotalStatistics).GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(x =>
            {
                var attribute = GetStatisticsCounterAttribute(x);
                // Properties without the attribute return null and are skipped. Attributes built
                // with the bool constructor are kept only if their CounterType and CounterResult
                // happen to equal the requested pair.
                return attribute != null && attribute.CounterType == counterType &&
                       attribute.CounterResult == counterResult;
            }).ToList();

            // Each matched property is read through reflection and widened to long before summing.
            // If nothing matches, the result is 0.
            return properties.Sum(x => TryGetIntValue(x.GetValue(this)));
        }

        /// <summary>
        /// GetCustomAttribute returns null when the attribute is absent, which is the case
        /// SumByAttribute's null check handles.
        /// </summary>
        private static StatisticsCounterAttribute GetStatisticsCounterAttribute(System.Reflection.PropertyInfo prop)
        {
            return prop.GetCustomAttribute<StatisticsCounterAttribute>();
        }

        /// <summary>
        /// Accepts only a boxed int and widens it to long. Any other runtime type, including a
        /// boxed long or null, falls through to the exception, so the method never returns a
        /// default value.
        /// </summary>
        internal static long TryGetIntValue(object obj)
        {
            if (obj is int i)
            {
                return i;
            }

            // This exception propagates out of SumByAttribute and then out of whichever Total* or
            // percentage getter was being read.
            throw new InvalidOperationException("Invalid type");
        }
    }
}
