using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.DTO.Connections;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ObbeNo.Common.Models;
using ObbeNo.Domain.ConfigurationModels.Connections;
using ObbeNo.Domain.Connections;
using ObbeNo.Domain.Connections.ParameterModels;
using ObbeNo.Domain.Interfaces;

namespace MelveVia.Web.API.Controllers.Connections;

/// <summary>
/// Provides a generic base controller for managing Google platform connections.
/// </summary>
/// <remarks>Inherit from this controller to implement connection management endpoints that require Google
/// authentication settings. The supported Google authentication method (private key or JSON) determines
/// post-processing and response handling during connection creation and updates. This base class enforces
/// method-specific file handling and ensures the correct service account information is used in responses. Intended for
/// internal use in connection management workflows where Google authentication integration is required.</remarks>
/// <typeparam name="TGoogleSettingsParams">The type that encapsulates the parameters required to configure Google connection settings. Must implement
/// IGoogleSettingsParams and provide a parameterless constructor.</typeparam>
/// <typeparam name="TConnectionDetailsGoogle">The type that represents the details of a Google platform connection, including supported Google authentication
/// methods.</typeparam>
/// <typeparam name="TGoogleSettingsDto">The type that represents the response model for Google connection settings, including authentication method and
/// credentials information.</typeparam>
public abstract class GoogleConnectionsControllerBase<TGoogleSettingsParams, TConnectionDetailsGoogle, TGoogleSettingsDto> : PlatformConnectionControllerBase<TGoogleSettingsParams, TConnectionDetailsGoogle, TGoogleSettingsDto>
        where TGoogleSettingsParams : IGoogleSettingsParams, new()
        where TConnectionDetailsGoogle : ConnectionsDetailsBase, IConnectionDetailsGoogleModel
        where TGoogleSettingsDto : IGoogleSettingsDto
{
    /// <summary>
    /// This holds per-request state. It is set in OnBeforeUpdate and read during settings
    /// resolution, which relies on a new controller instance per request. On create it stays empty.
    /// </summary>
    private string _previousEmailAddress = string.Empty;

    protected GoogleConnectionsControllerBase(IPlatformConnectionService<TGoogleSettingsParams, TConnectionDetailsGoogle> platformConnectionService,
        IPlatformConnectionFilesManager platformConnectionFilesManager, IMappingService mappingService, IAuditManager auditManager)
        : base(platformConnectionService, platformConnectionFilesManager, mappingService, auditManager)
    {
    }

    protected override void OnAfterCreate(CreatePlatformConnectionRequest<TGoogleSettingsDto> request, PlatformConnectionUnencryptedEntry<TConnectionDetailsGoogle> connectionEntry)
    {
        HandlePostProcessing(connectionEntry);
    }

    protected override void OnAfterUpdate(UpdatePlatformConnectionRequest<TGoogleSettingsDto> request, PlatformConnectionUnencryptedEntry<TConnectionDetailsGoogle> connectionEntry)
    {
        HandlePostProcessing(connectionEntry);
    }

    protected override void OnBeforeCreate(CreatePlatformConnectionRequest<TGoogleSettingsDto> request)
    {
        // Only the key path for the chosen method is checked. Other method values validate no file
        // at all.
        switch (request.Settings.GoogleAuthenticationMethod)
        {
            case GoogleAuthenticationMethod.PrivateKey:
                ValidateIfFilePathExists(request.Settings.PrivateKeyPath);
                break;
            case GoogleAuthenticationMethod.JsonKey:
                ValidateIfFilePathExists(request.Settings.JsonKeyPath);
                break;
        }
    }

    protected override void OnBeforeUpdate(UpdatePlatformConnectionRequest<TGoogleSettingsDto> request)
    {
        // Loaded both to compare key paths and to capture the current service account email for
        // the JSON fallback.
        var connection = PlatformConnectionService.Get(request.Id) ?? throw new NotFoundException($"Connection with ID {request.Id} not found");

        switch (request.Settings.GoogleAuthenticationMethod)
        {
            case GoogleAuthenticationMethod.PrivateKey:
                if (connection.Settings.PrivateKeyPath != request.Settings.PrivateKeyPath)
                {
                    ValidateIfFilePathExists(request.Settings.PrivateKeyPath);
                }
                break;
            case GoogleAuthenticationMethod.JsonKey:
                if (connection.Settings.JsonKeyPath != request.Settings.JsonKeyPath)
                {
                    ValidateIfFilePathExists(request.Settings.JsonKeyPath);
                }
                break;
        }

        // This must be set before ResolveSettingsParams runs. If the JSON key cannot be parsed,
        // the update then keeps the existing email instead of an empty one.
        _previousEmailAddress = connection.Settings.ServiceAccountEmailAddress;
    }

    protected override TGoogleSettingsParams ResolveSettingsParams(TGoogleSettingsDto settingsDto)
    {
        var response = base.ResolveSettingsParams(settingsDto);
        // The email is always overwritten here, from the parsed JSON key or from the DTO, whatever
        // the base mapping produced.
        response.ServiceAccountEmail = GetServiceAccountEmail(settingsDto);

        return response;
    }

    private string GetServiceAccountEmail(TGoogleSettingsDto settingsDto)
    {
        if (settingsDto.GoogleAuthenticationMethod == GoogleAuthenticationMethod.JsonKey)
        {
            // The JsonKey method needs a key path. A null path throws ArgumentNullException
            // instead of reaching the file manager.
            var parsedModel = PlatformConnectionFilesManager.GetParsedJsonFileDataParams(settingsDto.JsonKeyPath ?? throw new ArgumentNullException(nameof(GoogleCloudSettingsParams.JsonKeyPath)));
            // If parsing returns null or no email, the previous address is used. That is empty on
            // create and the stored value on update.
            return parsedModel?.ServiceAccountEmail ?? _previousEmailAddress;
        }

        // Any method other than JsonKey needs an explicit email. A null value throws, and an empty
        // string is passed through unchanged.
        return settingsDto.ServiceAccountEmailAddress ?? throw new ArgumentNullException("Service account email address is required when Google Authentication Method is PrivateKey");
    }

    private void HandlePostProcessing(PlatformConnectionUnencryptedEntry<TConnectionDetailsGoogle> connectionEntry)
    {
        // This switches on the saved entry's method, not the request's. Only the key file for that
        // method is stored, and the JSON key goes through the JSON-specific save.
        switch (connectionEntry.Settings.GoogleAuthenticationMethod)
        {
            case GoogleAuthenticationMethod.PrivateKey:
                SaveUploadedFileFromPropertyInfo(connectionEntry, nameof(IConnectionDetailsGoogleModel.PrivateKeyPath));
                break;
            case GoogleAuthenticationMethod.JsonKey:
                SaveUploadedJsonFileFromPropertyInfo(connectionEntry, nameof(GoogleCloudSettingsParams.JsonKeyPath));
                break;
        }
    }

}
