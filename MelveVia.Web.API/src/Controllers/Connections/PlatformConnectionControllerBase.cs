using System.Linq;
using System.Reflection;
using System.Text.Json;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Connections;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using MelveVia.Web.API.Utils;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.Connections;
using ObbeNo.Domain.Connections.Exceptions;
using ObbeNo.Domain.Connections.ParameterModels;
using ObbeNo.Domain.ConfigurationModels.Connections;
using ObbeNo.Domain.Interfaces;
using ObbeNo.Domain.Localization;
using ObbeNo.Domain.Utils;

namespace MelveVia.Web.API.Controllers.Connections;

/// <summary>
/// Shared base for the per-platform connection controllers; each derived class fixes the request
/// DTO, the service parameter model and the stored details model, and inherits the create, get,
/// update and file-size endpoints under its own controller route.
/// </summary>
[Route("api/[controller]")]
[Authorize]
[ApiController]
public abstract class PlatformConnectionControllerBase<TPlatformConnectionSettingsParams, TConnectionDetails, TPlatformConnectionSettingsDto>
    : ControllerBase
    where TPlatformConnectionSettingsParams : IPlatformConnectionSettingsParams
    where TPlatformConnectionSettingsDto : IConnectionSettingsDto
    where TConnectionDetails : ConnectionsDetailsBase
{
    /// <summary>
    /// Typed to the same parameter and details models as the controller, so settings resolved from
    /// the DTO can be passed straight to the service.
    /// </summary>
    protected readonly IPlatformConnectionService<TPlatformConnectionSettingsParams, TConnectionDetails>
        PlatformConnectionService;

    protected readonly IPlatformConnectionFilesManager PlatformConnectionFilesManager;
    private readonly IMappingService _mappingService;
    private readonly IAuditManager _auditManager;

    protected PlatformConnectionControllerBase(IPlatformConnectionService<TPlatformConnectionSettingsParams, TConnectionDetails> platformConnectionService,
        IPlatformConnectionFilesManager platformConnectionFilesManager, IMappingService mappingService,
        IAuditManager auditManager)
    {
        // All four dependencies are required; a null here fails construction instead of surfacing
        // later as a null reference inside a request.
        PlatformConnectionService = platformConnectionService ?? throw new ArgumentNullException(nameof(platformConnectionService));
        PlatformConnectionFilesManager = platformConnectionFilesManager ??
                                         throw new ArgumentNullException(nameof(platformConnectionFilesManager));
        _mappingService = mappingService ??
                          throw new ArgumentNullException(nameof(mappingService));
        _auditManager = auditManager ??
                        throw new ArgumentNullException(nameof(auditManager));
    }

    /// <summary>
    /// Create a new platform connection
    /// </summary>
    /// <remarks>
    /// Creates a new platform connection with the provided settings. Returns the created connection details.
    /// </remarks>
    /// <param name="request">The platform connection creation request containing the connection name and settings.</param>
    /// <returns>The created platform connection details.</returns>
    /// <response code="401">If the user is not authenticated.</response>
    /// <response code="400">When the settings are invalid or required properties are missing.</response>
    /// <response code="409">If a connection with the same name already exists or the platform type is unsupported.</response>
    [HttpPost]
    [Microsoft.AspNetCore.Http.EndpointSummary("Create a new platform connection")]
    [Microsoft.AspNetCore.Http.EndpointDescription("Creates a new platform connection with the provided settings. Returns the created connection details.")]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(ProblemDetails), 409)]
    public ActionResult<PlatformConnectionResponse<TPlatformConnectionSettingsDto>> Create(
        CreatePlatformConnectionRequest<TPlatformConnectionSettingsDto> request)
    {
        try
        {
            // The attempt is audited before any hook or mapping runs, so a request that fails
            // validation still leaves an action record next to its error record.
            LogAction(Messages.AuditConnectionCreateAction);

            OnBeforeCreate(request);

            // Settings are mapped before the service call; a derived class can override
            // ResolveSettingsParams to adjust the parameters before anything is stored.
            var settings = ResolveSettingsParams(request.Settings);

            var connectionEntry = PlatformConnectionService.Create(request.Name, request.ConnectionType, settings);

            OnAfterCreate(request, connectionEntry);

            // The location header points at the current action with the new id, and the body goes
            // through the same masking as Get and Update, so secrets are never echoed back on
            // create.
            return CreatedAtAction(null, new { id = connectionEntry.Id }, MapConnectionEntryToResponseModel(connectionEntry));
        }
        catch (Exception ex)
        {
            // Every failure is audited before translation, including the ones rethrown unchanged.
            LogError(Messages.AuditConnectionCreateError, ex);

            // Only these two domain exceptions become 409 responses; anything else keeps its own
            // type through the bare rethrow, which also preserves the stack trace.
            if (ex is DuplicateConnectionNameException)
                throw new ConflictException(Messages.ApiExceptionDuplicateConnectionName);

            if (ex is UnsupportedConnectionTypeException)
                throw new ConflictException(Messages.ApiExceptionPlatformSettingsMismatch);

            throw;
        }
    }

    /// <summary>
    /// Get platform connection by ID
    /// </summary>
    /// <remarks>
    /// Retrieves the details of a platform connection by its ID.
    /// </remarks>
    /// <param name="id">The ID of the platform connection to retrieve.</param>
    /// <returns>The platform connection details.</returns>
    /// <response code="401">If the user is not authenticated.</response>
    /// <response code="403">If the user doesn't have access to this connection.</response>
    /// <response code="404">If no connection with the specified ID exists.</response>
    /// <response code="409">If the connection type is unsupported for retrieval.</response>
    [HttpGet("{id}")]
    [Microsoft.AspNetCore.Http.EndpointSummary("Get platform connection by ID")]
    [Microsoft.AspNetCore.Http.EndpointDescription("Retrieves the details of a platform connection by its ID.")]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(ProblemDetails), 409)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConnectionDataAccess)]
    public ActionResult<PlatformConnectionResponse<TPlatformConnectionSettingsDto>> Get([AuthorizationMap(ParameterMap.ConnectionId)] int id)
    {
        // Unlike Create and Update, only UnsupportedConnectionTypeException is caught here, so a
        // NotFoundException or other failure passes through without an audit error entry, and
        // reads are never audited as actions.
        try
        {
            OnBeforeGet(id);

            var connectionEntry = PlatformConnectionService.Get(id);

            // A null entry from the service means the id is unknown and becomes a 404.
            if (connectionEntry == null)
                throw new NotFoundException($"{nameof(PlatformConnectionSetting)} '{id}' was not found");

            OnAfterGet(id, connectionEntry);

            return Ok(MapConnectionEntryToResponseModel(connectionEntry));
        }
        catch (UnsupportedConnectionTypeException ex)
        {
            LogError(Messages.ApiExceptionGetConnectionFailed, ex);
            throw new ConflictException(Messages.ApiExceptionPlatformSettingsMismatch);
        }
    }

    /// <summary>
    /// Update an existing platform connection
    /// </summary>
    /// <remarks>
    /// Updates an existing platform connection with the provided settings. Returns the updated connection details.
    /// </remarks>
    /// <param name="request">The update request containing the connection ID and new settings.</param>
    /// <returns>The updated platform connection details.</returns>
    /// <response code="401">If the user is not authenticated.</response>
    /// <response code="403">If the user doesn't have access to update this connection.</response>
    /// <response code="404">If the connection with the specified ID does not exist.</response>
    /// <response code="409">If a connection with settings type mismatch or duplicate name.</response>
    [HttpPut]
    [Microsoft.AspNetCore.Http.EndpointSummary("Update an existing platform connection")]
    [Microsoft.AspNetCore.Http.EndpointDescription("Updates an existing platform connection with the provided settings. Returns the updated connection details.")]
    [ProducesResponseType(typeof(ProblemDetails), 400)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [ProducesResponseType(typeof(ProblemDetails), 404)]
    [ProducesResponseType(typeof(ProblemDetails), 409)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConnectionDataAccess)]
    public ActionResult<PlatformConnectionResponse<TPlatformConnectionSettingsDto>> Update([AuthorizationMap(ParameterMap.ComplexObject)] UpdatePlatformConnectionRequest<TPlatformConnectionSettingsDto> request)
    {
        try
        {
            LogAction(Messages.AuditConnectionUpdateAction);

            OnBeforeUpdate(request);

            var settings = ResolveSettingsParams(request.Settings);

            // ResetSecrets names fields as they appear on the DTO; they are translated to the
            // matching details property names so the service knows which stored secrets to clear,
            // since masked secrets cannot be sent back to unset them.
            var secretNames = WriteOnlySecretHelper.MapSecretNames(
                typeof(TPlatformConnectionSettingsDto),
                typeof(TConnectionDetails), request.ResetSecrets);

            var connectionEntry = PlatformConnectionService.Update(request.Id, request.Name, settings, secretNames);

            // The NotFoundException thrown here is caught below, audited as an update error and
            // rethrown unchanged.
            if (connectionEntry == null)
                throw new NotFoundException($"{nameof(PlatformConnectionSetting)} '{request.Id}' was not found");

            OnAfterUpdate(request, connectionEntry);

            return Ok(MapConnectionEntryToResponseModel(connectionEntry));
        }
        catch (Exception ex)
        {
            LogError(Messages.AuditConnectionUpdateError, ex);

            if (ex is DuplicateConnectionNameException)
                throw new ConflictException(Messages.ApiExceptionDuplicateConnectionName);

            if (ex is UnsupportedConnectionTypeException)
                throw new ConflictException(Messages.ApiExceptionPlatformSettingsMismatch);

            throw;
        }
    }

    /// <summary>
    /// Get the file size for a platform connection
    /// </summary>
    /// <remarks>
    /// Retrieves the file size in bytes of the file associated with the specified platform connection.
    /// </remarks>
    /// <param name="id">The ID of the platform connection to get the file size for.</param>
    /// <returns>The file size in bytes, or null if no file is associated with the connection.</returns>
    /// <response code="401">If the user is not authenticated.</response>
    /// <response code="403">If the user doesn't have access to this connection.</response>
    [HttpGet("{id}/file-size")]
    [Microsoft.AspNetCore.Http.EndpointSummary("Get the file size for a platform connection")]
    [Microsoft.AspNetCore.Http.EndpointDescription("Retrieves the file size in bytes of the file associated with the specified platform connection.")]
    [ProducesResponseType(typeof(long?), 200)]
    [ProducesResponseType(typeof(ProblemDetails), 401)]
    [ProducesResponseType(typeof(ProblemDetails), 403)]
    [AuthorizationTypeFilter(AuthorizationCheckType.ConnectionDataAccess)]
    public ActionResult<long?> GetFileSize([AuthorizationMap(ParameterMap.ConnectionId)] int id)
    {
        // Returns null when no file is associated with the connection; there is no 404 path, so an
        // unknown id also answers 200.
        var fileSize = PlatformConnectionFilesManager.GetConnectionFileSize(id);
        return Ok(fileSize);
    }


    protected virtual PlatformConnectionResponse<TPlatformConnectionSettingsDto>
        MapConnectionEntryToResponseModel(PlatformConnectionUnencryptedEntry<TConnectionDetails> entry)
    {
        var settings = _mappingService.Map<TConnectionDetails, TPlatformConnectionSettingsDto>(entry.Settings);

        // The mapped settings are assumed non-null because every settings model is a class.
        // MaskSecrets yields the names of secrets that had a value, which become the SetSecrets
        // list.
        var maskedSecretSettings = WriteOnlySecretHelper.MaskSecrets(settings!); // all settings are classes

        return new PlatformConnectionResponse<TPlatformConnectionSettingsDto>
        {
            Id = entry.Id,
            Name = entry.Name,
            ConnectionType = entry.ConnectionType,
            Settings = settings,
            SetSecrets = maskedSecretSettings
                .Select(JsonNamingPolicy.CamelCase.ConvertName)
                .ToList()
        };
    }


    /// <summary>
    /// The empty hooks let derived controllers add steps such as saving uploaded files after the
    /// entry exists and has an id.
    /// </summary>
    protected virtual void OnAfterCreate(
        CreatePlatformConnectionRequest<TPlatformConnectionSettingsDto> request,
        PlatformConnectionUnencryptedEntry<TConnectionDetails> connectionEntry) { }

    protected virtual void OnAfterGet(int id,
        PlatformConnectionUnencryptedEntry<TConnectionDetails> connectionEntry) { }


    protected virtual void OnAfterUpdate(UpdatePlatformConnectionRequest<TPlatformConnectionSettingsDto> request,
        PlatformConnectionUnencryptedEntry<TConnectionDetails> connectionEntry) { }

    protected virtual void OnBeforeCreate(CreatePlatformConnectionRequest<TPlatformConnectionSettingsDto> request) { }
    protected virtual void OnBeforeGet(int id) { }

    protected virtual void OnBeforeUpdate(UpdatePlatformConnectionRequest<TPlatformConnectionSettingsDto> request) { }

    /// <summary>
    /// Default mapping straight from DTO to service parameters; override when a platform needs
    /// extra resolution.
    /// </summary>
    protected virtual TPlatformConnectionSettingsParams ResolveSettingsParams(TPlatformConnectionSettingsDto settingsDto) =>
        _mappingService.Map<TPlatformConnectionSettingsDto, TPlatformConnectionSettingsParams>(settingsDto);
    /// <summary>
    /// Saves an uploaded file based on a property with the ConnectionConfigMapAttribute that matches the current connection type
    /// </summary>
    /// <param name="connectionEntry">The connection entry containing the settings and connection type</param>
    /// <param name="propertyName">The name of the property in the connection settings that contains the mapped file path</param>
    /// <exception cref="ArgumentNullException">Thrown when required parameters are null</exception>
    /// <exception cref="InvalidOperationException">Thrown when the property or its mapping is not found</exception>
    protected void SaveUploadedFileFromPropertyInfo(
        PlatformConnectionUnencryptedEntry<TConnectionDetails> connectionEntry,
        string propertyName)
    {
        ThrowIf.Argument.IsNull(connectionEntry);
        ThrowIf.Argument.IsEmpty(propertyName);

        // Throws InvalidOperationException if the property is missing, has no mapping for this
        // connection type, or does not hold a string.
        var (filePath, connectionId, mappedFilePath) = ResolvePropertyInfoForFileOperation(connectionEntry, propertyName);

        // if the file path is empty, the existing file is removed instead of saved
        if (string.IsNullOrWhiteSpace(filePath))
        {
            // An empty or whitespace path means the user cleared the file, so the stored copy
            // under the mapped path is deleted.
            PlatformConnectionFilesManager.RemovePlatformConnectionFile(connectionId, mappedFilePath);
            return;
        }
        PlatformConnectionFilesManager.UpdatePlatformConnectionFile(filePath, connectionId, mappedFilePath);

    }

    /// <summary>
    /// Saves an uploaded JSON file based on a property with the ConnectionConfigMapAttribute that matches the current connection type
    /// </summary>
    /// <param name="connectionEntry">The connection entry containing the settings and connection type</param>
    /// <param name="propertyName">The name of the property in the connection settings that contains the mapped file path</param>
    /// <exception cref="ArgumentNullException">Thrown when required parameters are null</exception>
    /// <exception cref="InvalidOperationException">Thrown when the property or its mapping is not found</exception>
    protected void SaveUploadedJsonFileFromPropertyInfo(
        PlatformConnectionUnencryptedEntry<TConnectionDetails> connectionEntry,
        string propertyName)
    {
        ThrowIf.Argument.IsNull(connectionEntry);
        ThrowIf.Argument.IsEmpty(propertyName);

        var (filePath, connectionId, mappedFilePath) = ResolvePropertyInfoForFileOperation(connectionEntry, propertyName);

        // if the file path is empty, the existing file is removed instead of saved
        if (string.IsNullOrWhiteSpace(filePath))
        {
            // Same clear-to-delete rule as SaveUploadedFileFromPropertyInfo; only saving differs,
            // since the JSON variant validates the content.
            PlatformConnectionFilesManager.RemovePlatformConnectionFile(connectionId, mappedFilePath);
            return;
        }

        // Save the uploaded file using the mapped file path with JSON validation
        PlatformConnectionFilesManager.UpdatePlatformConnectionFileJson(filePath, connectionId, mappedFilePath);
    }


    /// <summary>
    /// Throws 404 when no uploaded file is known at the given path; a null path throws an argument
    /// exception first.
    /// </summary>
    protected void ValidateIfFilePathExists(string filePath)
    {
        ThrowIf.Argument.IsNull(filePath);

        if (!FilePathExists(filePath))
        {
            throw new NotFoundException($"File '{filePath}' does not exist on disk.");
        }
    }


    private (string filePath, int connectionId, string mappedFilePath) ResolvePropertyInfoForFileOperation(
        PlatformConnectionUnencryptedEntry<TConnectionDetails> connectionEntry,
        string propertyName)
    {
        // Looks the property up on the runtime type of the settings, so properties added by a
        // subclass of TConnectionDetails are found too.
        var filePathProperty = connectionEntry.Settings.GetType().GetProperty(propertyName)
                       ?? throw new InvalidOperationException(
                           $"Property '{propertyName}' not found on settings type '{typeof(TConnectionDetails).Name}'");

        // Find the path property name with a matching platform connection type in the ConnectionConfigMapAttribute
        var propertyPathName = GetMappedPropertyPath(filePathProperty, connectionEntry.ConnectionType) ??
                               throw new InvalidOperationException(
                                   $"No mapped file path configured for property '{propertyName}'");

        // A null value is an error here, while an empty string is returned and leads the callers
        // to delete the file.
        var filePath = filePathProperty.GetValue(connectionEntry.Settings) as string ??
                       throw new InvalidOperationException(
                           $"Property '{propertyName}' does not contain a file path");

        return new (filePath, connectionEntry.Id, propertyPathName);
    }

    private void LogAction(string action)
    {
        // The value read is the route "action" name, such as Create or Update, and it is passed on
        // as the connection type for the audit entry.
        var connectionType = ControllerContext.RouteData?.Values["action"]?.ToString();

        _auditManager.AuditAction(AuditMessage.Create(action, connectionType), connectionType, string.Empty);
    }

    private void LogError(string error, Exception ex)
    {
        var connectionType = ControllerContext.RouteData?.Values["action"]?.ToString();

        _auditManager.AuditError(AuditMessage.Create(error, connectionType), ex);
    }

    private bool FilePathExists(string filePath)
    {
        return PlatformConnectionFilesManager.GetUploadedPlatformConnectionFileInfo(filePath) != null;
    }

    /// <summary>
    /// Gets the mapped file path for a specific property based on the connection type.
    /// </summary>
    /// <param name="propertyInfo">The property to get the mapped file path for.</param>
    /// <param name="connectionType">The platform connection type.</param>
    /// <returns>The mapped file path property name, or null if no mapping exists.</returns>
    internal static string? GetMappedPropertyPath(PropertyInfo propertyInfo, PlatformConnectionType connectionType)
    {
        // A property may carry several mappings. The first one whose flags include the connection
        // type wins, so with overlapping flags the declaration order decides.
        var attributes = propertyInfo.GetCustomAttributes(typeof(ConnectionConfigMapAttribute));
        var mapAttribute = attributes
            .FirstOrDefault(a => ((ConnectionConfigMapAttribute)a).PlatformConnectionType.HasFlag(connectionType)) as ConnectionConfigMapAttribute;

        return mapAttribute?.PropertyName;
    }
}
