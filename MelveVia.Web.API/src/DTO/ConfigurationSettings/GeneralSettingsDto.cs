/*
 * Holds the general date filters and address domain replacements for a batch migration as a flat
 * DTO. The class attribute ties it to BatchGeneralMigration, and each property attribute names the
 * domain member it maps to, so the DTO property name need not match the domain name. All dates are
 * nullable, so the DTO can carry no value for any of them.
 */
using MelveVia.Web.API.Attributes;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.ConfigurationModels.Domain;
using ObbeNo.Domain.Extensions;
using ObbeNo.Domain.Properties;
using System.Text.Json.Serialization;
using MelveVia.Migrate.Common;
using MelveVia.Web.API.DTO.ConfigurationSettings.Destination;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;

namespace MelveVia.Web.API.DTO.ConfigurationSettings;

[DomainSettingsMap(typeof(BatchGeneralMigration))]
public class GeneralSettingsDto
{
    [DomainSettingsMap(nameof(BatchGeneralMigration.EmailFrom))]
    public DateTime? EmailFrom { get; set; }

    [DomainSettingsMap(nameof(BatchGeneralMigration.EmailTo))]
    public DateTime? EmailTo { get; set; }

    [DomainSettingsMap(nameof(BatchGeneralMigration.AppointmentsFrom))]
    public DateTime? AppointmentsFrom { get; set; }

    [DomainSettingsMap(nameof(BatchGeneralMigration.AppointmentsTo))]
    public DateTime? AppointmentsTo { get; set; }

    /// <summary>
    /// The attribute maps this property to DocumentsFromDate even though the DTO name drops the
    /// Date suffix, so renaming either side needs the attribute kept in step.
    /// </summary>
    [DomainSettingsMap(nameof(BatchGeneralMigration.DocumentsFromDate))]
    public DateTime? DocumentsFrom { get; set; }

    [DomainSettingsMap(nameof(BatchGeneralMigration.DocumentsToDate))]
    public DateTime? DocumentsTo { get; set; }

    [DomainSettingsMap(nameof(BatchGeneralMigration.ChatMessagesFromDate))]
    public DateTime? ChatMessagesFrom { get; set; }

    [DomainSettingsMap(nameof(BatchGeneralMigration.ChatMessagesToDate))]
    public DateTime? ChatMessagesTo { get; set; }

    /// <summary>
    /// This is the one non-date setting, a list of name/value string pairs, and it has no
    /// initializer, so it is null unless set.
    /// </summary>
    [DomainSettingsMap(nameof(BatchGeneralMigration.AddressDomainReplacements))]
    public List<NameValueStringPair> AddressDomainReplacements { get; set; }
}
