namespace MelveVia.Web.API.DTO
{
    /// <summary>
    /// Portal Statistics DTO.
    /// </summary>
    public class PortalStatisticsDto
    {
        /// <summary>
        /// Both parts are created at construction, so a new instance serializes with empty nested
        /// objects rather than nulls.
        /// </summary>
        private DomainInfoDto domainInfo = new();
        private StatsDto stats = new();

        /// <summary>
        /// Initializes a new instance of the <see cref="PortalStatisticsDto"/> class.
        /// </summary>
        public PortalStatisticsDto()
        {
        }

        /// <summary>
        /// Gets or sets domain info.
        /// </summary>
        public DomainInfoDto DomainInfo
        {
            get => domainInfo;
            set => domainInfo = value;
        }

        /// <summary>
        /// Gets or sets stats.
        /// </summary>
        public StatsDto Stats
        {
            get => stats;
            set => stats = value;
        }
    }
}
