/*
 * Contract for checking, installing, removing, starting and stopping services by name, all
 * asynchronously.
 */
using MelveVia.Installer.Utils.Models;

namespace MelveVia.Installer.Utils.Interfaces;

/// <summary>
/// Service Controller
/// </summary>
interface IServiceController
{
    /// <summary>
    /// Returns whether the service exists and its state together, so callers can check both in one
    /// awaited call.
    /// </summary>
    Task<(bool serviceExists, ServiceState serviceState)> GetServiceInfo(string serviceName);
    Task InstallService(string serviceName, string executableFileName);
    Task UninstallService(string serviceName);
    Task Start(string serviceName);
    Task Stop(string serviceName, bool ignoreError = false);
}
