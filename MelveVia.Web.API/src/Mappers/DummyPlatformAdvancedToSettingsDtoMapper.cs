/*
 * Turns the stored Dummy platform advanced settings model back into the DTO returned to clients.
 * It copies the same 25 generation settings that the DTO-to-model mapper writes. Because both
 * mappers list identical fields, a setting saved through one comes back unchanged through the
 * other.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Maps DummyPlatformAdvanced configuration model to DummyPlatformAdvancedSettingsDto.
///     Used for deserializing Dummy platform configuration JSON to API DTO format.
/// </summary>
public class DummyPlatformAdvancedToSettingsDtoMapper 
    : IMappingService<DummyPlatformAdvanced, DummyPlatformAdvancedSettingsDto>
{
    /// <summary>
    ///     Maps DummyPlatformAdvanced configuration model to DummyPlatformAdvancedSettingsDto.
    ///     Used for converting Domain configuration model to API DTO format.
    /// </summary>
    /// <param name="source">Source DummyPlatformAdvanced</param>
    /// <returns>Mapped DummyPlatformAdvancedSettingsDto</returns>
    public DummyPlatformAdvancedSettingsDto Map(DummyPlatformAdvanced source)
    {
        // Fields have the same names in both types, so each setting is a plain assignment with no
        // renaming or arithmetic. For example, a stored DummyDocumentsMaxSize of 2048 is returned
        // as 2048. A new setting has to be added here and to
        // DummyPlatformAdvancedSettingsDtoToDummyPlatformAdvancedMapper together. Otherwise it is
        // saved but reads back as its type's default, or the reverse. A null source throws
        // NullReferenceException when the first property is read.
        return new DummyPlatformAdvancedSettingsDto
        {
            DummyEmailMinItems = source.DummyEmailMinItems,
            DummyEmailMaxItems = source.DummyEmailMaxItems,
            DummyEmailGenerateFolders = source.DummyEmailGenerateFolders,
            DummyEmailMinFolderWidth = source.DummyEmailMinFolderWidth,
            DummyEmailMaxFolderWidth = source.DummyEmailMaxFolderWidth,
            DummyEmailMinFolderDepth = source.DummyEmailMinFolderDepth,
            DummyEmailMaxFolderDepth = source.DummyEmailMaxFolderDepth,
            DummyEmailMaxAttachmentsPercents = source.DummyEmailMaxAttachmentsPercents,
            DummyEmailMaxAttachmentSize = source.DummyEmailMaxAttachmentSize,
            DummyTasksMinItems = source.DummyTasksMinItems,
            DummyTasksMaxItems = source.DummyTasksMaxItems,
            DummyContactsMinItems = source.DummyContactsMinItems,
            DummyContactsMaxItems = source.DummyContactsMaxItems,
            DummyAppointmentsMinItems = source.DummyAppointmentsMinItems,
            DummyAppointmentsMaxItems = source.DummyAppointmentsMaxItems,
            DummyAppointmentsMaxAttachmentsPercents = source.DummyAppointmentsMaxAttachmentsPercents,
            DummyDocumentsMinItems = source.DummyDocumentsMinItems,
            DummyDocumentsMaxItems = source.DummyDocumentsMaxItems,
            DummyDocumentsMaxSize = source.DummyDocumentsMaxSize,
            DummyDocumentsFoldersMinItems = source.DummyDocumentsFoldersMinItems,
            DummyDocumentsFoldersMaxItems = source.DummyDocumentsFoldersMaxItems,
            DummyDocumentsGenerateFolders = source.DummyDocumentsGenerateFolders,
            DummyDocumentsFoldersMaxFolderWidth = source.DummyDocumentsFoldersMaxFolderWidth,
            DummyDocumentsFoldersMaxFolderDepth = source.DummyDocumentsFoldersMaxFolderDepth,
            DummyDocumentsAclUsers = source.DummyDocumentsAclUsers
        };
    }
}
