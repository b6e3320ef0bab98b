/*
 * Holds one grouped address entry: location text, country, coordinates in text and numbers, a
 * domain list and a count. Strings and the list start empty, not null.
 */
namespace MelveVia.Web.API.DTO
{
    public class AddressDto
    {
        public string Location { get; set; } = string.Empty;

        public string IsoCountry { get; set; } = string.Empty;

        public string LatLong { get; set; } = string.Empty;

        public List<string> Domains { get; set; } = [];

        public int Count { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
