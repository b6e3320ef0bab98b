/*
 * Maps Office connection details to the online-archive settings DTO using only the shared base
 * mapping, with no extra fields.
 */
using ObbeNo.Domain.ConfigurationModels.Connections;
using MelveVia.Web.API.DTO.Connections;

namespace MelveVia.Web.API.Mappers;

public class Microsoft365OnlineArchiveConnectionDetailsToDtoMapper : Microsoft365ConnectionDetailsToDtoMapperBase<ConnectionDetailsOfficeModel, Microsoft365OnlineArchiveSettingsDto>;
