/*
 * Copies a user's column visibility choices from the update request into the connection batch
 * column preference model, one flag at a time. There are seventeen flags, and each has the same
 * name on both sides. Nothing is validated or derived. A flag added to the request but not listed
 * here is not carried into the model.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Request;
using ObbeNo.Domain.ConfigurationManagment.ConnectionBatchColumnPreferences;

namespace MelveVia.Web.API.Mappers
{
    /// <summary>
    /// Stateless request-to-model mapper; its output is a fresh model built only from the request.
    /// </summary>
    public class UpdateColumnVisibilityPreferenceRequestToModelMapper : IMappingService<UpdateColumnVisibilityPreferenceRequest, ConnectionBatchUserColumnPreferencesModel>
    {
        public ConnectionBatchUserColumnPreferencesModel Map(UpdateColumnVisibilityPreferenceRequest source)
        {
            // All seventeen Show…Col properties are assigned, so the returned model reflects the
            // request in full rather than merging with earlier preferences.
            return new ConnectionBatchUserColumnPreferencesModel
            {
                ShowArchivePathCol = source.ShowArchivePathCol,
                ShowChannelsCol = source.ShowChannelsCol,
                ShowCalendarCol = source.ShowCalendarCol,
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
                ShowLinksParserCol = source.ShowLinksParserCol
            };
        }
    }
}
