/*
 * Provides the shared first step for turning a Google connection settings DTO into a parameter
 * object. It creates the parameter type and copies the four credential fields, and each subclass
 * calls base.Map before adding its own fields.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.Connections.ParameterModels;

namespace MelveVia.Web.API.Mappers;

/// <summary>
/// The new() constraint lets Map construct the parameter type, and the two interface constraints
/// supply the properties it reads and writes.
/// </summary>
public abstract class GoogleConnectionsSettingsToParamsMapperBase<TGoogleSettingsDto, TGoogleSettingsParams>
    : IMappingService<TGoogleSettingsDto, TGoogleSettingsParams>
	where TGoogleSettingsDto : IGoogleSettingsDto
	where TGoogleSettingsParams : IGoogleSettingsParams, new()
{
	public virtual TGoogleSettingsParams Map(TGoogleSettingsDto source)
	{
		// A fresh instance is created on every call, so results from separate calls never share
		// this object.
		var googleSettingsParams = new TGoogleSettingsParams();
		googleSettingsParams.DomainName = source.DomainName;
		googleSettingsParams.JsonKeyPath = source.JsonKeyPath;
		googleSettingsParams.PrivateKeyPath = source.PrivateKeyPath;
		googleSettingsParams.GoogleAuthenticationMethod = source.GoogleAuthenticationMethod;

		return googleSettingsParams;
	}
}
