namespace MelveVia.Web.API.DTO
{
    /// <summary>
    /// Counts for one time range. Dates are held as long, so their unit and epoch are set by
    /// whoever fills them, not by this type.
    /// </summary>
    public class RangeCountDto
    {
        private int count;
        /// <summary>
        /// Kept apart from Count; this type does not check GoCount against Count.
        /// </summary>
        private int goCount;
        private long startDate;
        private long endDate;

        public RangeCountDto()
        {
        }

        /// <summary>
        /// Gets or sets count.
        /// </summary>
        public int Count
        {
            get => count;
            set => count = value;
        }

        /// <summary>
        /// Gets or sets go count.
        /// </summary>
        public int GoCount
        {
            get => goCount;
            set => goCount = value;
        }

        /// <summary>
        /// Gets or sets start date.
        /// </summary>
        public long StartDate
        {
            get => startDate;
            set => startDate = value;
        }

        /// <summary>
        /// Gets or sets end date.
        /// </summary>
        public long EndDate
        {
            get => endDate;
            set => endDate = value;
        }
    }
}
