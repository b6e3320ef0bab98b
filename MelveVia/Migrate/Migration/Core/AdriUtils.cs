namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The metadata keys of a stored cloud-storage object, as CloudStorageImporter writes them.
    /// </summary>
    public class AdriUtils
    {
        public static AdriUtils Instance { get; } = new AdriUtils();

        public string CHash => "Hash";

        public string CTargetFileHash => "TargetFileHash";

        public string CRefObjectName => "ContentLocation";

        public string COriginalId => "Id";

        public string CCompressed => "Compressed";
    }
}
