namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The direction of traffic that an API throughput state is kept for, or the kind of a throughput message.
    /// </summary>
    public enum APIThroughputStateType
    {
        Export,
        Import,
        Info,
        Error,
        SourceGraph = Export,
        DestinationGraph = Import,
        OutBound = Export,
        InBound = Import,
        DownloadAPIThroughputState = Export,
        UploadAPIThroughputState = Import,
        ExportAPIBlockedContinuousThrottling = Export,
        ImportAPIBlockedContinuousThrottling = Import
    }
}
