/*
 * Holds a snapshot of six double rates: average and current values for exported items, imported
 * items and bytes per second. Each is a plain settable field that starts at 0.0 and is never
 * computed or checked here.
 */
namespace MelveVia.Web.API.DTO
{
    public class MigrationPerformanceStatisticsDto
    {
        /// <summary>
        /// Field names and defaults match the rate fields of MigrationPerformanceHistoryRecordDto,
        /// so copying one into the other is a property-by-property assignment, which no code here
        /// performs.
        /// </summary>
        private double averageExportItemsPerSecond = 0.0;
        private double averageImportItemsPerSecond = 0.0;
        private double averageThroughputBytesPerSecond = 0.0;
        private double currentExportItemsPerSecond = 0.0;
        private double currentImportItemsPerSecond = 0.0;
        private double currentThroughputBytesPerSecond = 0.0;

        public MigrationPerformanceStatisticsDto()
        {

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

        /// <summary>
        /// A current rate of 0.0 looks the same as an unset one, since every field starts at 0.0,
        /// so readers cannot tell the two apart.
        /// </summary>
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
