/*
 * Lifecycle states a service can report, including its pending transitions.
 */
namespace MelveVia.Installer.Utils.Models;

enum ServiceState
{
    None,

    Stopped,
    StopPending,
    StartPending,
    Running,
    ContinuePending,
    PausePending,
    Paused
}
