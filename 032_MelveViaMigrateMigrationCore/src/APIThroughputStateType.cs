namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The direction of traffic that an API throughput state is kept for.
    /// </summary>
    public enum APIThroughputStateType
    {
        Export,
        Import,
        SourceGraph = Export,
        DestinationGraph = Import,
        OutBound = Export,
        InBound = Import,
        DownloadAPIThroughputState = Export,
        UploadAPIThroughputState = Import
    }
}
