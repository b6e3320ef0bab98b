/*
 * Pairs a platform name with an int count, starting at "" and 0.
 */
namespace MelveVia.Web.API.DTO
{
    public class PortalStatsPlatformDto
    {
        private int count;
        private string name = string.Empty;

        public PortalStatsPlatformDto()
        {
        }

        public string Name
        {
            get => name;
            set => name = value;
        }

        public int Count
        {
            get => count;
            set => count = value;
        }
    }
}
