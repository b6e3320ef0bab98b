/*
 * Turns the Dummy platform advanced settings a client sends into the domain model that is stored.
 * It copies 25 generation settings field by field into a new instance: item counts, folder width
 * and depth, attachment share and size, and ACL users. DummyPlatformAdvancedToSettingsDtoMapper
 * copies the same fields back the other way.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Maps DummyPlatformAdvancedSettingsDto to DummyPlatformAdvanced configuration model.
///     Transforms API DTO to Domain configuration model for storing Dummy platform advanced settings in JSON.
/// </summary>
public class DummyPlatformAdvancedSettingsDtoToDummyPlatformAdvancedMapper 
    : IMappingService<DummyPlatformAdvancedSettingsDto, DummyPlatformAdvanced>
{
    /// <summary>
    ///     Maps DummyPlatformAdvancedSettingsDto to DummyPlatformAdvanced configuration model.
    ///     Transforms API DTO to Domain configuration model for storing in JSON.
    /// </summary>
    /// <param name="source">Source DummyPlatformAdvancedSettingsDto</param>
    /// <returns>Mapped DummyPlatformAdvanced configuration model</returns>
    public DummyPlatformAdvanced Map(DummyPlatformAdvancedSettingsDto source)
    {
        // No value is checked or adjusted on the way. A DTO with DummyEmailMinItems 10 and
        // DummyEmailMaxItems 5 yields a model holding 10 and 5, so any range rule has to be
        // enforced before this call or by whatever reads the model. The source must not be null,
        // because the first property read would throw NullReferenceException. Each field is listed
        // by hand, so a property added to both types but left out here keeps its default and is
        // lost when the settings are stored.
        return new DummyPlatformAdvanced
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
