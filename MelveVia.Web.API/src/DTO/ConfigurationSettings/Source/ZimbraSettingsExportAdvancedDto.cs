/*
 * Holds Zimbra export advanced settings: nullable flags for incoming appointment, task, contact
 * and mail folders, a group-member export switch, and options for duplicate messages, categories,
 * SOAP dates, direct mailbox connection and a wait value. Each property is bound by nameof to
 * ZimbraSettingsExportAdvanced, and every value is nullable, so an omitted setting stays null.
 */
using MelveVia.Web.API.Attributes;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.DTO.ConfigurationSettings.Source;


[DomainSettingsMap(typeof(ZimbraSettingsExportAdvanced))]
public class ZimbraSettingsExportAdvancedDto
{
    [DomainSettingsMap(nameof(ZimbraSettingsExportAdvanced.IncomingAppointmentFolders))]
    public bool? IncomingAppointmentFolders { get; set; }

    [DomainSettingsMap(nameof(ZimbraSettingsExportAdvanced.IncomingTaskFolders))]
    public bool? IncomingTaskFolders { get; set; }

    // Distribution List Settings

    [DomainSettingsMap(nameof(ZimbraSettingsExportAdvanced.ExportAllGroupMembers))]
    public bool? ExportAllGroupMembers { get; set; }

    // Folder-Based Settings

    [DomainSettingsMap(nameof(ZimbraSettingsExportAdvanced.IncomingContactFolders))]
    public bool? IncomingContactFolders { get; set; }

    [DomainSettingsMap(nameof(ZimbraSettingsExportAdvanced.IncomingMailFolders))]
    public bool? IncomingMailFolders { get; set; }

    // Zimbra Settings

    [DomainSettingsMap(nameof(ZimbraSettingsExportAdvanced.ZimbraAllowDuplicateMessages))]
    public bool? ZimbraAllowDuplicateMessages { get; set; }

    [DomainSettingsMap(nameof(ZimbraSettingsExportAdvanced.Categories))]
    public bool? Categories { get; set; }

    /// <summary>
    /// UnavailableWait is the only number in this class; its unit and range are not set here, so
    /// any int is accepted.
    /// </summary>
    [DomainSettingsMap(nameof(ZimbraSettingsExportAdvanced.UnavailableWait))]
    public int? UnavailableWait { get; set; }

    [DomainSettingsMap(nameof(ZimbraSettingsExportAdvanced.UseSoapDate))]
    public bool? UseSoapDate { get; set; }

    [DomainSettingsMap(nameof(ZimbraSettingsExportAdvanced.ZimbraDirectMailboxConnection))]
    public bool? ZimbraDirectMailboxConnection { get; set; }
}
