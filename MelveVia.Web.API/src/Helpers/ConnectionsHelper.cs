/*
 * Serves the current customer's platform connections to the API: it lists them with or without
 * connected-project counts, returns details for one, deletes one, and lists the platforms
 * available. Every connection lookup is scoped by the CustomerId of the current user, so an id
 * that belongs to another customer is reported as not found. A stored platform is a plain int,
 * read as the export or the import platform enum depending on the entry's connection type. The
 * private helpers turn that int into a name or description and hide platforms that are undefined
 * or marked Obsolete.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Configs;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using MelveVia.Web.API.Helpers.Services;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Utils;
using System;
using System.Linq;
using System.Reflection;

namespace MelveVia.Web.API.Helpers;

public class ConnectionsHelper : IConnectionsHelper
{
    private readonly IPlatformConnectionRepository _connectionRepository;
    private readonly IUserInfoProvider _userInfoProvider;
    private readonly IPlatformConnectionFileRepository _connectionFileRepository;
    private readonly IConnectionPlatformsProvider _connectionPlatformsProvider;
    private readonly IFeaturesConfiguration _featuresConfiguration;

    public ConnectionsHelper(
        IPlatformConnectionRepository connectionRepository,
        IUserInfoProvider userInfoProvider,
        IPlatformConnectionFileRepository connectionFileRepository,
        IConnectionPlatformsProvider connectionPlatformsProvider,
        IFeaturesConfiguration featuresConfiguration)
    {
        // Each dependency is required; a null one fails construction at once rather than on first
        // use.
        _connectionRepository = connectionRepository ?? throw new ArgumentNullException(nameof(connectionRepository));
        _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
        _connectionFileRepository = connectionFileRepository ?? throw new ArgumentNullException(nameof(connectionFileRepository));
        _connectionPlatformsProvider = connectionPlatformsProvider ?? throw new ArgumentNullException(nameof(connectionPlatformsProvider));
        _featuresConfiguration = featuresConfiguration ?? throw new ArgumentNullException(nameof(featuresConfiguration));
    }

    public GetConnectionsWithProjectCountResponse GetConnectionsWithProjectCount(GetConnectionsWithProjectCountRequest request)
    {
        ThrowIf.Argument.IsNull(request);

        // The repository already narrows the rows to this customer and the requested connection
        // type; the steps below only filter and project them.
        var connectionEntries = _connectionRepository.GetSummaryWithProjectCountByCustomerId(_userInfoProvider.CurrentUser.CustomerId, request.ConnectionType);

        // dummy platform feature
        if (!_featuresConfiguration.FeatureDummyPlatformEnabled)
        {
            // The check compares against the export enum's DummyPlatform value for every entry,
            // whatever its connection type.
            connectionEntries = connectionEntries.Where(x => x.Platform != (int)MigrationPlatformExport.DummyPlatform); // dummy platform
        }

		// Drops entries whose platform int is not a defined member of its enum or whose member
		// carries ObsoleteAttribute.
		connectionEntries = connectionEntries.Where(IsNotDeprecatedPlatform);

		// ConnectionType is cast from the data-access enum to the Core enum, so the two enums must
		// keep matching numeric values.
		var returnList = connectionEntries.Select(cEntry =>
        {
            return new ConnectionWithProjectCountDto
            {
                Id = cEntry.Id,
                PlatformId = cEntry.Platform,
                PlatformName = GetPlatformNameForType(cEntry.Platform, cEntry.ConnectionType),
                PlatformDescription = GetPlatformDescriptionForType(cEntry.Platform, cEntry.ConnectionType),
                Name = cEntry.Name,
                Domain = cEntry.Domain,
                ConnectionType = (MelveVia.Migrate.Migration.Core.Enums.PlatformProjectConnectionType)cEntry.ConnectionType,
                TestStatus = cEntry.TestStatus,
                CreatedOn = cEntry.CreatedOn,
                NumberOfConnectedProjects = cEntry.NumberOfConnectedProjects
            };
        }).ToList();

        return new GetConnectionsWithProjectCountResponse
        {
            Connections = returnList
        };
    }

    public void DeleteConnection(DeleteConnectionRequest request)
    {
        ThrowIf.Argument.IsNull(request);

        // The customer-scoped list is searched instead of fetching by id, so a foreign connection
        // id ends in NotFoundException rather than being deleted.
        var connectionEntry = _connectionRepository.GetByCustomerId(_userInfoProvider.CurrentUser.CustomerId)
            .FirstOrDefault(x => x.Id == request.ConnectionId);
        if (connectionEntry == null)
        {
            throw new NotFoundException($"Connection Entry with Id '{request.ConnectionId}' could not be found.");
        }

        // The count is queried by the request id, which at this point equals the found entry's Id.
        var projectCounter = _connectionRepository.GetNumberOfConnectedProjectsByConnectionId(request.ConnectionId);
        if (projectCounter > 0)
        {
            throw new ConflictException("There are still projects connected to the connection.");
        }

        // The file entry is looked up for this instance only and is removed before the connection
        // row; a connection with no file is still deleted.
        var fileEntry = _connectionFileRepository.GetConnectionFileByConnectionId(connectionEntry.Id, InstanceHelper.GetInstanceId());
        if (fileEntry != null)
        {
            _connectionFileRepository.Delete(fileEntry.Id);
        }

        _connectionRepository.Delete(connectionEntry.Id);
    }

    public GetPlatformsResponse GetPlatforms(GetPlatformsRequest request)
    {
        ThrowIf.Argument.IsNull(request);

        var platforms = _connectionPlatformsProvider.GetConnectionPlatforms(request.ConnectionType);

        // Platforms are sorted by group first, then by name within each group.
        var returnList = platforms
            .OrderBy(x => x.GroupName)
            .ThenBy(x => x.Name)
            .ToList();

        return new GetPlatformsResponse
        {
            Platforms = returnList
        };
    }

    public GetConnectionsResponse GetConnections(GetConnectionsRequest request)
    {
        ThrowIf.Argument.IsNull(request);

        var connectionEntries = _connectionRepository.GetByCustomerId(_userInfoProvider.CurrentUser.CustomerId);

        // The filtering and mapping run in memory on the customer's full list. The result is
        // sorted by the resolved platform name and then by connection name.
        var returnList = connectionEntries.Where(x => x.ConnectionType == request.ConnectionType)
			.Where(x => !IsDeprecatedPlatform(x.Platform, x.ConnectionType))
			.Select(cEntry =>
			{
				return new ConnectionDto
				{
					Id = cEntry.Id,
					Domain = cEntry.Domain,
					Name = cEntry.Name,
					PlatformId = cEntry.Platform,
					TestStatus = cEntry.TestStatus,
					PlatformName = GetPlatformNameForType(cEntry.Platform, cEntry.ConnectionType)
                };
        })
        .OrderBy(x=>x.PlatformName)
        .ThenBy(x => x.Name)
        .ToList();

        return new GetConnectionsResponse
        {
            Connections = returnList
        };
    }

	/// <summary>
	/// Uses the same customer-scoped lookup as DeleteConnection, so an unknown id or another
	/// customer's id both throw NotFoundException.
	/// </summary>
	public ConnectionDetailsDto GetConnectionDetails(int connectionId)
	{
		var connection = _connectionRepository.GetByCustomerId(_userInfoProvider.CurrentUser.CustomerId)
			.FirstOrDefault(x => x.Id == connectionId);
		if (connection == null)
		{
			throw new NotFoundException($"Connection Entry with Id '{connectionId}' could not be found.");
		}

		return new ConnectionDetailsDto
		{
			Id = connection.Id,
			Domain = connection.Domain,
			Name = connection.Name,
			PlatformId = connection.Platform,
			PlatformName = GetPlatformNameForType(connection.Platform, connection.ConnectionType),
			TestStatus = connection.TestStatus,
			ConnectionType = connection.ConnectionType
		};
	}

	/// <summary>
	/// The enum value's ToString is used as a field name. An undefined value formats as its digits,
	/// for example 999 becomes "999", so no field matches and the raw id string is returned. A
	/// defined member returns its DescriptionAttribute text, or the member name if it has none.
	/// </summary>
	private string GetPlatformDescriptionForType(int platformId, PlatformConnectionType type)
    {
        FieldInfo? field;
        if (type == PlatformConnectionType.Export)
        {
            var platform = (MigrationPlatformExport)platformId;
            field = platform.GetType().GetField(platform.ToString());
        }
        else
        {
            var platform = (MigrationPlatformImport)platformId;
            field = platform.GetType().GetField(platform.ToString());
        }

        if (field == null)
        {
            return platformId.ToString();
        }
        else
        {
            var attribute = Attribute.GetCustomAttribute(field, typeof(System.ComponentModel.DescriptionAttribute)) as System.ComponentModel.DescriptionAttribute;
            if (attribute != null)
            {
                return attribute.Description;
            }

            return field.Name;
        }
    }

    /// <summary>
    /// Returns the enum member name; an undefined id comes back as its digits, since enum ToString
    /// falls back to the number.
    /// </summary>
    private string GetPlatformNameForType(int platformId, PlatformConnectionType type)
    {
        if (type == PlatformConnectionType.Export)
        {
            return ((MigrationPlatformExport)platformId).ToString();
        }
        else
        {
            return ((MigrationPlatformImport)platformId).ToString();
        }
    }

	/// <summary>
	/// The int is boxed as whichever enum the connection type selects, so the same id can be
	/// deprecated for export but not for import. An id with no defined member counts as deprecated,
	/// which hides rows whose stored platform has no matching enum member.
	/// </summary>
	private bool IsDeprecatedPlatform(int platformId, PlatformConnectionType type)
	{
		Enum platform = type == PlatformConnectionType.Export
			? (MigrationPlatformExport)platformId
			: (MigrationPlatformImport)platformId;

		if (!Enum.IsDefined(platform.GetType(), platformId))
			return true;

		return AttributesHelper.ReadEnumAttribute<ObsoleteAttribute>(platform) is not null;
	}
    /// <summary>
    /// Wraps IsDeprecatedPlatform so it can be passed as a method group to Where on project-count
    /// entries.
    /// </summary>
    private bool IsNotDeprecatedPlatform(PlatformConnectionWithProjectCountEntry entry)
    {
        return !IsDeprecatedPlatform(entry.Platform, entry.ConnectionType);
    }
}
