/*
 * Carries an uploaded domain replacement file for a configuration, together with an Accept string
 * and the configuration's Guid. UploadedFile is required at initialization. The Guid is marked
 * with AuthorizationMap under ParameterMap.ConfigurationId.
 */
using MelveVia.Web.API.Attributes;
using Microsoft.AspNetCore.Http;
using System;

namespace MelveVia.Web.API.DTO.Request
{
    public class UploadDomainReplacementFileRequest
    {
        private IFormFile _uploadedFile = null!;
        private string _accept = string.Empty;
        private Guid _configurationId;

        public required IFormFile UploadedFile
        {
            get => _uploadedFile;
            set => _uploadedFile = value;
        }

        public string Accept
        {
            get => _accept;
            set => _accept = value;
        }

        [AuthorizationMap(ParameterMap.ConfigurationId)]
        public Guid ConfigurationId
        {
            get => _configurationId;
            set => _configurationId = value;
        }
    }
}
