/*
 * Email notification templates: reading data by an optional Guid and an EmailNotificationType,
 * plus asynchronous enable toggling and saving, both of which return an int.
 */
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using ObbeNo.Common.Models;
using System;
using System.Threading.Tasks;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces
{
    public interface IEmailTemplatesHelper
    {
        EmailTemplatesResponse GetEmailTemplatesData(Guid? id, EmailNotificationType type);
        Task<int> ChangeEnabledStatus(EmailTemplatesChangeEnableRequest data);
        Task<int> SaveEmailTemplate(EmailTemplateSaveRequest data);
    }
}
