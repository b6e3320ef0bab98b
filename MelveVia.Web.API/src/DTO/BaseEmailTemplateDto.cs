/*
 * Holds a minimal email template record: an id, a notification type, a name and an enable flag.
 */
namespace MelveVia.Web.API.DTO
{
    public class BaseEmailTemplateDto
    {
        public int Id { get; set; }

        public ObbeNo.Common.Models.EmailNotificationType Type { get; set; }

        public string Name { get; set; }

        public bool Enable { get; set; }
    }
}
