/*
 * Carries one migrated item's data and destination for the MaaS completion event.
 */
using MelveVia.Migrate.Migration.Core.MaaS.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace MelveVia.Migrate.Migration.Core.MaaS.Models
{
	public class ItemMetadata : IItemMetadata
	{
		public string Id { get; set; }
		public string Type { get; set; }
		public string UserId { get; set; }

		/// <summary>
		/// StringEnumConverter writes SourceUserType to JSON by its enum name rather than its
		/// number.
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public UserType SourceUserType { get; set; }
		public string BucketName { get; set; }
		public string Domain { get; set; }
		public string Storage { get; set; }
		public DateTime Created { get; set; } = DateTime.UtcNow;
		public object Data { get; set; }
	}
}
