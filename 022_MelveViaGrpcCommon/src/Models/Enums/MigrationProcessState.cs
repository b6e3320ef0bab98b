namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// Completed, Stopped and Error are end states; Stopping comes before Stopped.
    /// </summary>
    public enum MigrationProcessState
    {
        None,
        PreparingData,
        Running, 
        Queueing,
        Completed,
        Stopped,
        Error,
        Stopping
    }
}
