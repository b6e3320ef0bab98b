namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// The two When values depend on another migration; DateTime depends only on the clock.
    /// </summary>
    public enum ScheduleType
    {
        // Run At Specific Date and Time
        DateTime,
        //Wait for Migration to finish before staring next one
        WhenSpecificMigrationCompleted,
        //Wait for migration progress to reach certain point before starting next one
        WhenSpecificMigrationPercentCompleted,

        // Other spellings that callers use for the values above.
        OnConfigurationComplete = WhenSpecificMigrationCompleted,
        ScheduleAfterMigrationFinished = WhenSpecificMigrationCompleted,
        OnConfigurationCompletePercent = WhenSpecificMigrationPercentCompleted,
        ScheduleAfterMigrationCompletedPercent = WhenSpecificMigrationPercentCompleted,
    }
}
