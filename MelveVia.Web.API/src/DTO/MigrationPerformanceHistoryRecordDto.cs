/*
 * Stores one timestamped performance sample: the time it was recorded plus six double rates. There
 * is an average and a current value each for exported items, imported items and bytes per second.
 * It carries the same six rates as MigrationPerformanceStatisticsDto with a timestamp added, but
 * no code here converts between the two. Every property simply stores what it is given.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.DTO;
using System;

namespace MelveVia.Web.API.DTO
{
    public class MigrationPerformanceHistoryRecordDto
    {
        /// <summary>
        /// The timestamp starts at DateTime.MinValue, so a record whose timestamp still equals it
        /// was never given one.
        /// </summary>
        private DateTime historyRecordTimestamp = DateTime.MinValue;
        /// <summary>
        /// Averages and current rates are separate fields: setting a current rate does not update
        /// its average, so the caller must assign both.
        /// </summary>
        private double averageExportItemsPerSecond = 0.0;
        private double averageImportItemsPerSecond = 0.0;
        private double averageThroughputBytesPerSecond = 0.0;
        private double currentExportItemsPerSecond = 0.0;
        private double currentImportItemsPerSecond = 0.0;
        private double currentThroughputBytesPerSecond = 0.0;

        public MigrationPerformanceHistoryRecordDto()
        {

        }

        public DateTime HistoryRecordTimestamp
        {
            get
            {
                return historyRecordTimestamp;
            }
            set
            {
                historyRecordTimestamp = value;
            }
        }

        public double AverageExportItemsPerSecond
        {
            get
            {
                return averageExportItemsPerSecond;
            }
            set
            {
                averageExportItemsPerSecond = value;
            }
        }

        public double AverageImportItemsPerSecond
        {
            get
            {
                return averageImportItemsPerSecond;
            }
            set
            {
                averageImportItemsPerSecond = value;
            }
        }

        public double AverageThroughputBytesPerSecond
        {
            get
            {
                return averageThroughputBytesPerSecond;
            }
            set
            {
                averageThroughputBytesPerSecond = value;
            }
        }

        public double CurrentExportItemsPerSecond
        {
            get
            {
                return currentExportItemsPerSecond;
            }
            set
            {
                currentExportItemsPerSecond = value;
            }
        }

        public double CurrentImportItemsPerSecond
        {
            get
            {
                return currentImportItemsPerSecond;
            }
            set
            {
                currentImportItemsPerSecond = value;
            }
        }

        /// <summary>
        /// As a double, any rate accepts fractions such as 0.5 and also NaN or infinity, and no
        /// setter rejects them.
        /// </summary>
        public double CurrentThroughputBytesPerSecond
        {
            get
            {
                return currentThroughputBytesPerSecond;
            }
            set
            {
                currentThroughputBytesPerSecond = value;
            }
        }
    }

}
