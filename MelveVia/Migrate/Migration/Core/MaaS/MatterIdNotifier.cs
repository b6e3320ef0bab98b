/*
 * Static, publicly settable callback that takes a matter id string and is shared across the
 * process.
 */
using System;

namespace MelveVia.Migrate.Migration.Core.MaaS
{
    public static class MatterIdNotifier
    {
        public static Action<string> OnMatterIdChanged;
    }
}
