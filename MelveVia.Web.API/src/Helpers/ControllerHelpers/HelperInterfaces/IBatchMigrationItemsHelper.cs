using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces
{
    /// <summary>
    /// Migration item operations for one batch configuration.
    /// </summary>
    public interface IBatchMigrationItemsHelper
    {
        void AddMigrationItem(AddMigrationItemRequest request);
        void UpdateMigrationItem(UpdateMigrationItemRequest request);
        void DeleteMigrationItems(DeleteMigrationItemRequest request);
        GetMigrationItemsResponse GetMigrationItems(GetMigrationItemsRequest request);
        /// <summary>
        /// Imports users from an uploaded file; the preview call shows the filtered result without
        /// importing.
        /// </summary>
        void ImportUsersFromFile(ImportUsersFromFileRequest request);
        PreviewFilteredUsersFromFileResponse PreviewFilteredUsersFromFile(PreviewFilteredUsersFromFileRequest request);
        void UpdateColumnsVisibilityPreference(UpdateColumnVisibilityPreferenceRequest request);
        GetBatchItemsInitDataResponse GetBatchItemsInitData(Guid configurationId);
        void MigrationTypeChange(ImportTypeChangeRequest request);
        /// <summary>
        /// Returns a count, which the name suggests is the number of items changed.
        /// </summary>
        int MigrateItemPropertyChange(ItemPropertyChangeRequest request);
        void ImportUsersFromSource(ImportUsersFromSourceRequest request);
        /// <summary>
        /// Lets callers avoid starting a second source import while one is running.
        /// </summary>
        bool CheckIfImportUsersFromSourceAreInProcess(Guid configurationId);

        /// <summary>
        /// Generates a spreadsheet option file that represents the current table. If the table doesn't have any records, it will generate an empty
        /// spreadsheet.
        /// </summary>
        /// <param name="request">Contains the configuration Id (required), and migration item ids (optional).
        /// The current filter on the <see cref="GetMigrationItems(GetMigrationItemsRequest)"/> endpoint must also be set before performing export.</param>
        FileStreamResult Export(ExportBatchItemsRequest request);
        /// <summary>
        /// Ids of all users in the configuration; the filtered variant applies the same filter as
        /// GetMigrationItems.
        /// </summary>
        List<int> GetAllUserIds(Guid configurationId);
        List<int> GetAllFilteredUserIds(GetMigrationItemsRequest request);
        void ClearMigrationItemsHistory(ClearMigrationItemsHistoryRequest request);
    }
}
