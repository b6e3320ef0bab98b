/*
 * Carries one row of raw figures: two int counts, the domain, the reseller, and the source and
 * destination types as text. All values are set independently, starting at 0 or "".
 */
namespace MelveVia.Web.API.DTO
{
    public class RawDataDto
    {
        private int count;
        /// <summary>
        /// GoCount is separate from Count, and nothing here keeps GoCount at or below Count.
        /// </summary>
        private int goCount;
        private string domain = string.Empty;

        private string reseller = string.Empty;

        /// <summary>
        /// SourceTypes and DestinationTypes are single strings, not lists. Any separator inside
        /// them comes from the code that fills them.
        /// </summary>
        private string sourceTypes = string.Empty;

        private string destinationTypes = string.Empty;

        public RawDataDto()
        {
        }

        public int Count
        {
            get => count;
            set => count = value;
        }

        public string Domain
        {
            get => domain;
            set => domain = value;
        }

        public string Reseller
        {
            get => reseller;
            set => reseller = value;
        }

        public string SourceTypes
        {
            get => sourceTypes;
            set => sourceTypes = value;
        }

        public string DestinationTypes
        {
            get => destinationTypes;
            set => destinationTypes = value;
        }

        public int GoCount
        {
            get => goCount;
            set => goCount = value;
        }
    }
}
