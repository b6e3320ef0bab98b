/*
 * Counts the items and their size for one message type.
 */
using MelveVia.Migrate.Migration.Core;
using System.Text.Json.Serialization;

namespace MelveVia.Web.API.DTO.Response
{
    public class ItemTypeDomainStatisticsDto
    {
        /// <summary>
        /// Serializes ItemType as its enum name instead of its number.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public MessageType ItemType { get; set; }

        public long Count { get; set; }

        public long Size { get; set; }
    }
}
