using Microsoft.Extensions.Configuration;

namespace ObbeNo.DataAccess;

/// <summary>
/// The PostgreSQL connection factory for a process that has no configuration of its own to hand
/// in, such as the environment scan process: it reads the program's appsettings.json (beside the
/// executable) and the environment.
/// </summary>
public class ConnectionFactoryPostgre : PostgreConnectionFactory
{
    public ConnectionFactoryPostgre()
        : base(new ConnectionStringProvider(new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json", optional: true)
            .AddEnvironmentVariables()
            .Build()))
    {
    }
}
