/*
 * Builds the column-visibility response from a user's stored column preferences for a connection
 * batch. It copies each of the 17 Show...Col flags one to one into a new response object and reads
 * no other members of the model.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Response;
using ObbeNo.Domain.ConfigurationManagment.ConnectionBatchColumnPreferences;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Mapper for converting ConnectionBatchUserColumnPreferencesModel to GetColumnsVisibilityPreferenceResponse.
/// </summary>
public class ConnectionBatchUserColumnPreferencesToResponseMapper
    : IMappingService<ConnectionBatchUserColumnPreferencesModel, GetColumnsVisibilityPreferenceResponse>
{
    /// <summary>
    ///     Maps ConnectionBatchUserColumnPreferencesModel to GetColumnsVisibilityPreferenceResponse.
    /// </summary>
    /// <param name="source">Source ConnectionBatchUserColumnPreferencesModel.</param>
    /// <returns>Mapped GetColumnsVisibilityPreferenceResponse.</returns>
    public GetColumnsVisibilityPreferenceResponse Map(ConnectionBatchUserColumnPreferencesModel source)
    {
        // Each flag is copied under the same name, so a value read from the model reaches the
        // caller unchanged. A property added to the response but not listed here keeps its type's
        // default in every response. A null source throws NullReferenceException on the first
        // property read.
        return new GetColumnsVisibilityPreferenceResponse
        {
            ShowArchivePathCol = source.ShowArchivePathCol,
            ShowCalendarCol = source.ShowCalendarCol,
            ShowChannelsCol = source.ShowChannelsCol,
            ShowContactsCol = source.ShowContactsCol,
            ShowFamilyNameCol = source.ShowFamilyNameCol,
            ShowDocPathCol = source.ShowDocPathCol,
            ShowDocPathDestCol = source.ShowDocPathDestCol,
            ShowDriveCol = source.ShowDriveCol,
            ShowExportNameCol = source.ShowExportNameCol,
            ShowImportNameCol = source.ShowImportNameCol,
            ShowMailCol = source.ShowMailCol,
            ShowGivenNameCol = source.ShowGivenNameCol,
            ShowNotesCol = source.ShowNotesCol,
            ShowPasswordCol = source.ShowPasswordCol,
            ShowSitesCol = source.ShowSitesCol,
            ShowTasksCol = source.ShowTasksCol,
            ShowLinksParserCol = source.ShowLinksParserCol,
        };
    }
}
