/*
 * Domain replacement files: Upload takes a form file, an accept value and a configuration Guid,
 * and ParseCsvFile reads a file by relative path into name/value string pairs.
 */
using MelveVia.Web.API.DTO.Response;
using Microsoft.AspNetCore.Http;
using MelveVia.Migrate.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces
{
    public interface IDomainReplacementHelper
    {
        Task<UploadDomainReplacementFileResponse> Upload(IFormFile uploadedFile, string accept, Guid configurationId);
        List<NameValueStringPair> ParseCsvFile(Guid configurationId, string relativePath);
    }
}
