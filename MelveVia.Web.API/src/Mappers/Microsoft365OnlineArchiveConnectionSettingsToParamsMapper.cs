/*
 * Maps the online-archive settings DTO to its params model using only the shared base copy, adding
 * nothing.
 */
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.Connections.ParameterModels;

namespace MelveVia.Web.API.Mappers;

public class Microsoft365OnlineArchiveConnectionSettingsToParamsMapper : Microsoft365ConnectionSettingsToParamsMapperBase<Microsoft365OnlineArchiveSettingsDto, Microsoft365OnlineArchiveSettingsParams>;
