/*
 * Reads and saves migration settings for one configuration under api/BatchConfigSettings. One GET
 * returns the full settings bundle, serialized with its own JSON options. Four POST actions each
 * save one group of settings (general, general advanced, source, destination) by passing the
 * request to the injected helper and replying with an empty 200. Every action is checked for
 * configuration-data access. The four saves are also audited and marked to extract the
 * configuration ID for the user-info provider. The controller holds only the helper reference and
 * no per-request state.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using System.Text.Json;
using System.Text.Json.Serialization;
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Response;

namespace MelveVia.Web.API.Controllers
{
    /// <summary>
    /// Class-level Authorize requires an authenticated user for all five actions. Routes resolve
    /// under api/BatchConfigSettings.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class BatchConfigSettingsController : ControllerBase
    {
        /// <summary>
        /// Assigned once in the constructor and only read by the actions.
        /// </summary>
        private readonly IBatchConfigSettingsHelper _batchConfigSettingsHelper;

        /// <summary>
        /// Throws on a null helper so a misconfigured container fails at construction rather than
        /// inside an action.
        /// </summary>
        public BatchConfigSettingsController(IBatchConfigSettingsHelper batchConfigSettingsHelper)
        {
            _batchConfigSettingsHelper =
                batchConfigSettingsHelper ?? throw new ArgumentNullException(Messages.BatchConfigSettingsControllerNull);
        }

        /// <summary>
        /// The configurationId route segment is part of this template. This read action carries
        /// only the configuration-data check, without the audit or user-info extraction attributes
        /// that each save action has. Its error responses are declared without a ProblemDetails
        /// type, unlike those of the save actions.
        /// </summary>
        [EndpointSummary("Get batch configuration settings")]
        [EndpointDescription("Returns all migration configuration settings for the specified configuration ID, including general, general advanced, source advanced, and destination advanced settings. Each setting includes metadata such as label, description, category, default value, and validation constraints. Settings that are hidden for the current source/destination platform combination are excluded.")]
        [HttpGet("{configurationId}")]
        [ProducesResponseType(typeof(GetBatchConfigSettingsResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(StatusCodes.Status403Forbidden)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        public IActionResult GetBatchConfigSettings(
            [AuthorizationMap(Attributes.ParameterMap.ComplexObject)]
            GetBatchConfigSettingsRequest request)
        {
            // The controller does not shape the settings. Hiding platform-specific entries is the
            // helper's work, and the object it returns is serialized whole below.
            var response = _batchConfigSettingsHelper.GetBatchConfigSettings(request);

            // Passing explicit options makes this response ignore the application's configured
            // serializer settings. Property names become camelCase, properties whose value is null
            // are omitted rather than written as null, and enum members are written by name. For
            // example, a member Foo with value 0 is written as "Foo", not 0. Clients must
            // therefore treat an absent property as null. A new options object is built on every
            // call.
            return new JsonResult(response, new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                Converters = { new JsonStringEnumConverter() }
            });
        }

        /// <summary>
        /// With no From attribute, ApiController infers the complex request type as a JSON body for
        /// this POST. The audit, authorization and user-info extraction attributes form the stack
        /// that all four save actions repeat with their own audit keys.
        /// </summary>
        [EndpointSummary("Save general settings")]
        [EndpointDescription("Saves general migration settings for the specified configuration.")]
        [HttpPost("save-general-settings")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [AuditTypeFilter("Audit_Save_General_Settings_Action", "Audit_Save_General_Settings_Error")]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        [ExtractParameterToUserInfoProviderFilter(UserInfoProviderParameterType.ConfigurationId)]
        public ActionResult SaveGeneralSettings([AuthorizationMap(Attributes.ParameterMap.ComplexObject)] SaveGeneralSettingsRequest request)
        {
            // Any value the helper returns is not used. Success is signalled only by reaching
            // Ok(), and a helper exception leaves the action before that point.
            _batchConfigSettingsHelper.SaveGeneralSettings(request);

            // Ok() with no argument produces an empty 200, matching the untyped 200 declared
            // above.
            return Ok();
        }

        /// <summary>
        /// The request is passed through unchanged. The rule that null properties keep their stored
        /// values must therefore be enforced by the helper; this method never touches individual
        /// fields.
        /// </summary>
        [EndpointSummary("Save general advanced settings")]
        [EndpointDescription("Saves advanced general migration settings for the specified configuration. Only provided properties are updated; null properties retain their current values.")]
        [HttpPost("save-general-advanced-settings")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [AuditTypeFilter("Audit_Save_Advanced_General_Settings_Action", "Audit_Save_Advanced_General_Settings_Error")]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        [ExtractParameterToUserInfoProviderFilter(UserInfoProviderParameterType.ConfigurationId)]
        public ActionResult SaveGeneralAdvancedSettings([AuthorizationMap(Attributes.ParameterMap.ComplexObject)] SaveGeneralAdvancedSettingsRequest request)
        {
            // No result is read back, and there is no try/catch around the call.
            _batchConfigSettingsHelper.SaveGeneralAdvancedSettings(request);

            return Ok();
        }

        /// <summary>
        /// The controller never inspects the source platform. Whatever shape the body binds to as
        /// SaveSourceSettingsRequest is handed on as is, so platform-specific validation lives in
        /// the helper or in model binding.
        /// </summary>
        [EndpointSummary("Save source settings")]
        [EndpointDescription("Saves the advanced settings for the source platform of the specified configuration. The structure of SourceAdvancedSettings varies based on the source platform (e.g., Office365, GoogleApps, Exchange, Box, Dropbox). Only provided properties are updated; null properties retain their current values.")]
        [HttpPost("save-source-settings")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [AuditTypeFilter("Audit_Save_Source_Settings_Action", "Audit_Save_Source_Settings_Error")]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        [ExtractParameterToUserInfoProviderFilter(UserInfoProviderParameterType.ConfigurationId)]
        public ActionResult SaveSourceSettings([AuthorizationMap(Attributes.ParameterMap.ComplexObject)] SaveSourceSettingsRequest request)
        {
            // As in the other save actions, an exception from the helper prevents the empty 200
            // below.
            _batchConfigSettingsHelper.SaveSourceSettings(request);

            return Ok();
        }

        /// <summary>
        /// Mirrors SaveSourceSettings for the destination side, with its own audit keys and the
        /// same authorization and extraction attributes.
        /// </summary>
        [EndpointSummary("Save destination settings")]
        [EndpointDescription("Saves the advanced settings for the destination platform of the specified configuration. The structure of DestinationAdvancedSettings varies based on the destination platform (e.g., Office365, GoogleApps, Exchange, Azure Storage). Only provided properties are updated; null properties retain their current values.")]
        [HttpPost("save-destination-settings")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        [AuditTypeFilter("Audit_Save_Destination_Settings_Action", "Audit_Save_Destination_Settings_Error")]
        [AuthorizationTypeFilter(AuthorizationCheckType.ConfigurationDataAccess)]
        [ExtractParameterToUserInfoProviderFilter(UserInfoProviderParameterType.ConfigurationId)]
        public ActionResult SaveDestinationSettings([AuthorizationMap(Attributes.ParameterMap.ComplexObject)] SaveDestinationSettingsRequest request)
        {
            // The request goes to the helper untouched. Null properties in it are passed through,
            // and what they mean for stored values is the helper's concern.
            _batchConfigSettingsHelper.SaveDestinationSettings(request);

            // An empty 200 is the only success response. The client gets no echo of the saved
            // settings and must call the GET action to read them back.
            return Ok();
        }
    }
}
