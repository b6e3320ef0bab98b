namespace MelveVia.Migrate.Common.DI.MaaS;

/// <summary>
/// Represents application configuration settings required for integration with Google Cloud services, including project
/// identifiers, endpoint URLs, and migration retry parameters.
/// </summary>
/// <remarks>Implementations of this interface provide configuration values that can be injected where needed to
/// control application behavior for Google Cloud integration and migration processes. All URLs and identifiers should
/// be set according to the target Google Cloud environment and migration requirements. These settings are typically
/// used to initialize clients and pipelines that interact with Google Cloud APIs or perform data migration.</remarks>
public interface IApplicationConfig
{
    /// <summary>
    /// Gets the Google project identifier.
    /// </summary>
    string GoogleProjectId { get; }

    /// <summary>
    /// Gets the public API URL.
    /// </summary>
    string PublicApiUrl { get; }

    /// <summary>
    /// Gets the central project identifier.
    /// </summary>
    string CentralProjectId { get; }

    /// <summary>
    /// Gets the container project identifier.
    /// </summary>
    string ContainerProjectId { get; }

    /// <summary>
    /// Gets the domain user list endpoint.
    /// </summary>
    string DomainUserListEndpoint { get; }

    /// <summary>
    /// Gets the secret identifier.
    /// </summary>
    string SecretId { get; }

    /// <summary>
    /// Gets a value indicating whether to use application default credentials.
    /// </summary>
    bool UseApplicationDefaultCredentials { get; }

    /// <summary>
    /// Gets the maximum number of attempts to restart failed items.
    /// </summary>
    int MaxAttemptsToRestartFailedItems { get; }

    /// <summary>
    /// Gets the failed items retry ability threshold.
    /// </summary>
    int FailedItemsRetryAbilityThreshold { get; }
}
