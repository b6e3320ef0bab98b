/*
 * Wraps platforms in a list that starts empty rather than null.
 */
namespace MelveVia.Web.API.DTO.Response
{
    public class GetPlatformsResponse
    {
        public List<PlatformDto> Platforms { get; set; } = new List<PlatformDto>();
    }
}
