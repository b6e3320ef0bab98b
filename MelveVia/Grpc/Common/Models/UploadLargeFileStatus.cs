/*
 * Reports a large-file upload by Guid id, state, signed URL and file name.
 */
using System;
using MelveVia.Grpc.Common.Models.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MelveVia.Grpc.Common.Models
{
    public class UploadLargeFileStatus
    {
        public Guid Id { get; set; }

        /// <summary>
        /// Json.NET writes and reads State as its enum member name, not a number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public LargeFileUploadState State { get; set; }

        public string SignedUrl { get; set; }

        public string FileName { get; set; }
    }
}
