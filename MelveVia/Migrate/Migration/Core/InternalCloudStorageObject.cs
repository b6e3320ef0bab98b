/*
 * Represents a stored cloud object on top of InternalBase, holding its URL, content type, byte
 * length and a string-to-string metadata map. The hash, target file hash, reference object name,
 * compression flag and original id are all read from that map through GetMetadata, using keys that
 * AdriUtils.Instance supplies. OriginalId falls back to the metadata value when its field is empty
 * and caches what it finds.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    public class InternalCloudStorageObject : InternalBase
    {
        private string originalId;
        
        private string url;
        private string contentType;
        private long length;
        private Dictionary<string, string> metadata;
        
        public InternalCloudStorageObject() { }
        public InternalCloudStorageObject(Configuration configuration, string name) : base(configuration, name, null) { }

        public string Url
        {
            get => url;
            set => url = value;
        }
        
        public string ContentType
        {
            get => contentType;
            set => contentType = value;
        }

        [CreateIndex(true)]
        public string OriginalId
        {
            // An empty field triggers a metadata lookup whose result is stored; a missing key
            // stores string.Empty, so later reads repeat the lookup until a non-empty value is
            // found or set.
            get => string.IsNullOrEmpty(originalId) ? (originalId = GetOriginalId() ?? string.Empty) : originalId;
            set => originalId = value;
        }
        
        public long Length
        {
            get => length;
            set => length = value;
        }
        
        [SerializeAs(SerializeAsType.Json)]
        public Dictionary<string, string> Metadata 
        {
            get => metadata;
            set => metadata = value;
        }

        public string GetHash()
        {
            return GetMetadata(AdriUtils.Instance.CHash);
        }

        public string GetTargetFileHash()
        {
            return GetMetadata(AdriUtils.Instance.CTargetFileHash);
        }
        
        public string GetRefObjectName()
        {
            return GetMetadata(AdriUtils.Instance.CRefObjectName);
        }

        /// <summary>
        /// Requires the compression key to be present: bool.Parse throws on a null value and
        /// accepts only "True" or "False", in any letter case.
        /// </summary>
        public bool IsCompressed()
        {
            return bool.Parse(GetMetadata(AdriUtils.Instance.CCompressed));
        }

        /// <summary>
        /// Gives null both when Metadata is unset and when the key is absent, so none of the
        /// key-based getters throws on a missing entry.
        /// </summary>
        public string GetMetadata(string key)
        {
            return Metadata != null && Metadata.ContainsKey(key) ? Metadata[key] : null;
        }

        private string GetOriginalId()
        {
            return GetMetadata(AdriUtils.Instance.COriginalId);
        }
    }
}
