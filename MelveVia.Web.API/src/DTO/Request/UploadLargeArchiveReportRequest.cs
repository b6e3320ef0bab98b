/*
 * Describes a large archive report upload by configuration Guid, file name and file path. The Guid
 * carries the AuthorizationMap ConfigurationId marker, and both strings start empty rather than
 * null.
 */
using MelveVia.Web.API.Attributes;
using System;

namespace MelveVia.Web.API.DTO.Request
{
    public class UploadLargeArchiveReportRequest
    {
        private Guid _configurationId;
        private string _fileName = string.Empty;
        private string _filePath = string.Empty;

        [AuthorizationMap(ParameterMap.ConfigurationId)]
        public Guid ConfigurationId
        {
            get => _configurationId;
            set => _configurationId = value;
        }

        public string FileName
        {
            get => _fileName;
            set => _fileName = value;
        }

        public string FilePath
        {
            get => _filePath;
            set => _filePath = value;
        }
    }
}
