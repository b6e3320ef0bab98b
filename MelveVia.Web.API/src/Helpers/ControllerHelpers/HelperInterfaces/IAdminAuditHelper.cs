/*
 * Admin audit views: an audit data table built from request parameters, the initial screen data,
 * and one audit entry's details as string key/value pairs.
 */
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using System.Collections.Generic;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces
{
    public interface IAdminAuditHelper
    {
        AuditDataTableResponse GetAuditData(AuditDataTableRequest parameters);

        AdminAuditInitResponse GetInitData();

        List<KeyValuePair<string, string>> GetAuditDetails(int auditId);
    }
}
