namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// WebService is pinned to 3, leaving 2 unused; the members after it take 4 and 5.
    /// </summary>
    public enum GrpcServiceType
    {
        PrimaryService,
        SecondaryService,
        WebService = 3,
        ResultsLogsService,
        ServiceController,
        // The names the factories use for the same services.
        Primary = PrimaryService,
        PrimaryMigrator = PrimaryService,
        Secondary = SecondaryService,
        ResultsLogs = ResultsLogsService,
        Interop = WebService
    }
}
