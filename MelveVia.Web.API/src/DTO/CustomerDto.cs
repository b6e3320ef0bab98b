/*
 * Plain customer record holding a Guid identifier and optional name, email, address and phone
 * text.
 */
namespace MelveVia.Web.API.DTO
{
    public class CustomerDto
    {
        public Guid Id { get; set; }
        public string? Name { get; set; }
        public string? Email { get; set; }
        public string? Address { get; set; }
        public string? Phone { get; set; }
    }
}
