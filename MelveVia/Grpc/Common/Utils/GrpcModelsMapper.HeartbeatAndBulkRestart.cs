/*
 * Builds the outgoing heartbeat request from HeartbeatEventArgs and converts bulk-restart items in
 * both directions between the common model and the proto message. Scalar fields are copied as they
 * are, and strings and nested models go through the shared ToGrpcString and ToGrpcModel helpers.
 * The migration type crosses the wire as a plain int.
 */
using System;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Proto.Services;

namespace MelveVia.Grpc.Common.Utils;

public static partial class GrpcModelsMapper
{
    /// <summary>
    /// Mirror of the heartbeat reader. The pending operations go through the flags writer, and
    /// each state entry's items are wrapped in a SecondaryServiceProcessingItemsList.
    /// </summary>
    public static PublishSecondaryMigrationServiceHeartbeatRequest ToGrpcModel (this HeartbeatEventArgs model)
    {
        // The timestamp is made UTC before mapping, so a local 10:00 at UTC+2 is sent as 08:00
        // UTC; SessionId is sent in its string form.
        var result = new PublishSecondaryMigrationServiceHeartbeatRequest ()
        {
            MaxUsers = model.MaxUsers,
            SessionId = model.SessionId.ToString (),
            Version = ToGrpcString (model.Version),
            HostName = ToGrpcString (model.HostName),
            Vmname = ToGrpcString (model.VmName),
            Timestamp = ToGrpcModel (model.Timestamp.ToUniversalTime ()),
            IsPrimary = model.IsPrimary,
            WindowsDefenderInstalled = model.WindowsDefenderInstalled,
            WindowsUpdateDisabled = model.WindowsUpdateDisabled,
            SecondaryServiceSettingsDefaults = ToGrpcModel (model.SecondaryServiceSettingsDefaults),
        };
        // The pending operation is written into result.PendingOperation, the instance the request
        // already holds, rather than assigned to it.
        ToGrpcModel (model.PendingOperation, result.PendingOperation);
        // Each state entry becomes one map entry, and an entry with an empty item list still
        // produces an empty SecondaryServiceProcessingItemsList.
        foreach (var state in model.State)
        {
            var processingItems = new SecondaryServiceProcessingItemsList ();
            state.Value.ForEach (i => processingItems.Items.Add (ToGrpcModel (i)));
            result.State.Add (state.Key, processingItems);
        }
        return result;
    }

    private static Proto.Services.BulkRestartMigrationItem ToGrpcModel (this Common.Models.BulkRestartMigrationItem model)
    {
        return new ()
        {
            UserId = ToGrpcString (model.UserId),
            ParallelMigrationType = (int)model.ParallelMigrationType,
        };
    }

    private static Common.Models.BulkRestartMigrationItem FromGrpcModel (this Proto.Services.BulkRestartMigrationItem model)
    {
        // The int is cast back as it is; an int with no matching member still casts, giving an
        // enum value outside the named members.
        return new (model.UserId, (ParallelMigrationType)model.ParallelMigrationType);
    }
}
