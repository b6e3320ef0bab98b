/*
 * Extends the base email template DTO with an address, subject, optional time-zone value, body,
 * untyped data and a parameter list.
 */
using System;
using System.Collections.Generic;
using ObbeNo.Domain.Models.EmailNotifications;

namespace MelveVia.Web.API.DTO;

public class EmailTemplateDto : BaseEmailTemplateDto
{
    public string Address { get; set; } = string.Empty;

    public string Subject { get; set; } = string.Empty;

    public int? LocalTimeZone { get; set; }

    public string Body { get; set; } = string.Empty;

    public dynamic? Data { get; set; }

    /// <summary>
    /// Defaults to an empty array, so it is not null unless a caller assigns null.
    /// </summary>
    public IReadOnlyCollection<EmailNotificationParameter> Parameters { get; set; }
        = Array.Empty<EmailNotificationParameter>();
}
