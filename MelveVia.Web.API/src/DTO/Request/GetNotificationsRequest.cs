/*
 * Notification query: entries after an id, filtered by project, configuration, types and time
 * range. It is paged by StartIndex and an optional MaxCount.
 */
using Microsoft.AspNetCore.Mvc;
using ObbeNo.Common.Notification;

namespace MelveVia.Web.API.DTO.Request;

public class GetNotificationsRequest
{
  public long? MinNotificationIdExclusive { get; set; }

  public Guid? ProjectId { get; set; }

  public Guid? ConfigurationId { get; set; }

  /// <summary>
  /// Binds from repeated "Types" query keys, one per value.
  /// </summary>
  [FromQuery]
  public MetaType[]? Types { get; set; }

  public DateTime? From { get; set; }

  public DateTime? To { get; set; }

  public int StartIndex { get; set; }

  public int? MaxCount { get; set; }
}
