/*
 * Defines the user fields shared by admin DTOs, plus a FluentValidation validator written against
 * the base type. The validator applies to any derived instance. The name, phone and address
 * strings go through SystemTextJsonSanitizeConverter during JSON handling.
 */
using System.Text.Json.Serialization;
using MelveVia.Web.API.Attributes;
using FluentValidation;
using ObbeNo.Domain.Json;

namespace MelveVia.Web.API.DTO
{
    public abstract class BaseUserAdminDto
    {
        /// <summary>
        /// The constructor is protected, so only derived classes can create instances.
        /// </summary>
        protected BaseUserAdminDto()
        {
        }

        /// <summary>
        /// Marks Id with ParameterMap.UserId for the AuthorizationMap attribute.
        /// </summary>
        [AuthorizationMap(ParameterMap.UserId)]
        public string Id { get; set; }

        [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
        public string FirstName { get; set; }

        [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
        public string LastName { get; set; }

        public string Username { get; set; }

        [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
        public string Phone { get; set; }

        [JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
        public string Address { get; set; }
    }

    public class BaseUserAdminDtoValidator : AbstractValidator<BaseUserAdminDto>
    {
        public BaseUserAdminDtoValidator()
        {
            // Each field gets two separate rules. The patterns end in *, so an empty string
            // matches them and only NotEmpty rejects it. For example, "Jane Doe" passes, but
            // "O'Brien" fails on the apostrophe.
            this.RuleFor(x => x.FirstName).NotEmpty().WithMessage("Name is required.");
            this.RuleFor(x => x.FirstName).Matches("^[a-zA-Z0-9 ]*$").WithMessage("Name can only contain letters, numbers and spaces.").WithMessage("User First Name cannot contain illegal characters from '^[a-zA-Z0-9 ]*$'.");
            this.RuleFor(x => x.LastName).NotEmpty().WithMessage("Surname is required.");
            this.RuleFor(x => x.LastName).Matches("^[a-zA-Z0-9 ]*$").WithMessage("Surname can only contain letters, numbers and spaces.").WithMessage("User Last Name cannot contain illegal characters from '^[a-zA-Z0-9 ]*$'. ");
            this.RuleFor(x => x.Username).NotEmpty().WithMessage("Username is required.");
            this.RuleFor(x => x.Username).Matches(@"^[a-zA-Z0-9-._@+]*$").WithMessage("Username can only contain letters, numbers and characters '@-._+'.").WithMessage(@"User Login Name cannot contain illegal characters from '^[a-zA-Z0-9-._@+]*$'.");
        }
    }
}
