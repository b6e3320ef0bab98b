namespace ObbeNo.Domain.MigrationValidation;

/// <summary>
/// Why a migration may not start or be scheduled; the web API turns each into its message.
/// </summary>
public enum MigrationValidationErrorCode
{
    /// <summary>
    /// Members take implicit values from zero in declaration order. Inserting or reordering members
    /// renumbers the ones after them, which matters wherever the number rather than the name is
    /// stored or sent.
    /// </summary>
    MigrationAlreadyRunningForUms,
    SourceConnectionIsLocked,
    MigrationAlreadyRunningForDestinationEnvironment,
    DestinationConnectionIsLocked,
    DestinationAdminIsNotAdmin,
    DestinationAdminIsNotAServiceAccount,
    VolumeCapReached,
    VolumeCapReachedExceeded,
    GarbageCollectionRunning,
    StagingDbSchemaVersionMismatch,
    MissingRequiredScopes,
    TooManyFailedUsersToRestart,
    HseLicenseLimitWouldBeReached,
    CanExecutorsBeLockedCheckFailed,
    SourceConnectionIsInvalid,
    DestinationConnectionIsInvalid,
    SourceAuthorizationFailed,
    DestinationAuthorizationFailed,
    LicenseCheckFailed,
    ConfigurationIsInvalid,
    GoogleGatewayIdMissing,
    GoogleGatewayIdNotValid,
    ConnectionOAuthMissing,
    ConnectionOAuthNotValid,
    ExportNotAllowed,
    MigrationNotAllowed,
    IncompatibleConfiguration,
    NotRecommendedVersion
}
