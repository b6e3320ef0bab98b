/*
 * Creates an ExchangePowerShellExecuter for a given domain, handing each one the storage location
 * manager received at construction.
 */
using System;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Migrate.Migration.Core.PowerShell;

namespace MelveVia.Migrate.Migration.PowerShell.Exchange;

public class ExchangePowerShellExecuterFactory : IPowerShellExecuterFactory
{
    private readonly IStorageLocationManager _storageLocationManager;

    public ExchangePowerShellExecuterFactory(IStorageLocationManager storageLocationManager)
    {
        _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
    }

    /// <summary>
    /// Each call returns a new instance; disposing it releases the shared executor for that domain.
    /// </summary>
    public IPowerShellExecuter BuildPowerShellExecuter(string domain)
    {
        return new ExchangePowerShellExecuter(_storageLocationManager, domain);
    }
}
