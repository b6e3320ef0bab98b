using System;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Common.UI
{
    /// <summary>
    /// The engine configuration the console's web requests are made with. The console loads no
    /// migration configuration file, so it is a new one with the engine's defaults, made on first use.
    /// </summary>
    public static class ConfigurationProvider
    {
        private static readonly Lazy<Configuration> _data = new Lazy<Configuration>(() => new Configuration());

        public static Configuration Data => _data.Value;
    }
}
