/*
 * Carries paging, sorting, a text filter and a list of migration states for a migration item
 * listing, and validates them. States are read and written as enum names through a nested
 * converter with its own options, so outer serializer settings do not change how the list is
 * handled. The validator then rejects undefined states, a page number or page size of zero or
 * less, and an undefined sort direction.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using MelveVia.Migrate.Migration.Core;
using FluentValidation;
using MelveVia.Grpc.Common.Models.Enums;
using ObbeNo.Common.Models;

namespace MelveVia.Web.API.DTO.Request
{
    public class MigrationItemsFilterDto
    {
        [JsonConverter(typeof(StateListConverter))]
        public List<MigrationState> States { get; set; } = new();

        private sealed class StateListConverter : JsonConverter<List<MigrationState>>
        {
            /// <summary>
            /// Shared by every read and write; JsonStringEnumConverter also accepts numeric values
            /// on read, which the IsInEnum rule below then checks.
            /// </summary>
            private static readonly JsonSerializerOptions ElementOptions = new() { Converters = { new JsonStringEnumConverter() } };

            public override List<MigrationState>? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
                => JsonSerializer.Deserialize<List<MigrationState>>(ref reader, ElementOptions);

            public override void Write(Utf8JsonWriter writer, List<MigrationState> value, JsonSerializerOptions options)
                => JsonSerializer.Serialize(writer, value, ElementOptions);
        }

        /// <summary>
        /// When the JSON omits these fields, the request asks for page 1 with 100 items.
        /// </summary>
        public int PageSize { get; set; } = 100;

        public int PageNumber { get; set; } = 1;

        public string SortColumn { get; set; } = string.Empty;

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public SortDirection SortDirection { get; set; }

        public string Filter { get; set; } = string.Empty;
    }

    public class MigrationItemsFilterDtoValidator : AbstractValidator<MigrationItemsFilterDto>
    {
        public MigrationItemsFilterDtoValidator()
        {
            RuleFor(x => x.PageNumber)
                .GreaterThan(0)
                .WithMessage("PageNumber must be greater than 0.");

            RuleFor(x => x.PageSize)
                .GreaterThan(0)
                .WithMessage("PageSize must be greater than 0.");

            // An empty list passes; a list holding an undefined number such as 999 fails.
            RuleFor(x => x.States)
                .ForEach(x => x.IsInEnum())
                .WithMessage("States can only contain valid MigrationState values.");

            RuleFor(x => x.SortDirection)
                .IsInEnum()
                .WithMessage("SortDirection must be a valid SortDirection value.");
        }
    }
}
