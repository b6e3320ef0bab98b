/*
 * Which appointments to migrate: all of them, owned ones only, or owned plus external ones, with
 * display text.
 */
using System.ComponentModel;

namespace MelveVia.Migrate.Migration.Core
{
    public enum OwnedAppointmentsOnlyMigration
    {
        [Description("All Appointments")]
        All,
        [Description("Owned Appointments Only")]
        OwnedAppointmentsOnly,
        [Description("Owned and External Appointments")]
        OwnedAppointmentsAndExternal
    }
}
