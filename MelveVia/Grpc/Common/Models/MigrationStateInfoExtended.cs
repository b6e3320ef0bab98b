/*
 * Pairs a migration's state with its volume cap state.
 */
namespace MelveVia.Grpc.Common.Models
{
    public class MigrationStateInfoExtended
    {
        public MigrationStateInfo MigrationStateInfo { get; set; }

        public VolumeCapState VolumeCapState { get; set; }
    }
}
