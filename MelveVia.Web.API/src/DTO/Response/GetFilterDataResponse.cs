/*
 * Supplies filter choices: projects, configurations nested as ConfigInfo, and a minimum date. Both
 * lists start empty, and MinDate defaults to DateTime.MinValue.
 */
namespace MelveVia.Web.API.DTO.Response
{
    public class GetFilterDataResponse
    {
        public List<ProjectDto> Projects { get; set; } = new List<ProjectDto>();

        public List<ConfigInfo> Configurations { get; set; } = new List<ConfigInfo>();

        public DateTime MinDate { get; set; }

        public class ConfigInfo
        {
            public Guid Id { get; set; }

            public Guid ProjectId { get; set; }

            public string Name { get; set; } = string.Empty;
        }
    }
}
