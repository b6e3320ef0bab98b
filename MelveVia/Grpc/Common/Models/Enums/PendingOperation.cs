/*
 * Pending-operation bit flags; combine them with OR and test single bits with HasFlag, since the
 * combined value overlaps both processing bits.
 */
using System;

namespace MelveVia.Grpc.Common.Models.Enums
{
    [Flags]
    public enum PendingOperation
    {
        None = 0,
        UnmoveableMigration = 1,
        ProcessingMigrationLogs = 2,
        ProcessingMigrationHistory = 4,
        ProcessingHistoryAndLogs = 6 // ProcessingMigrationLogs + ProcessingMigrationHistory
    }
}
