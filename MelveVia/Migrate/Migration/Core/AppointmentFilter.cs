/*
 * Static checks that decide whether appointment items are excluded by configuration. The overloads
 * that take an item unpack the fields they need and pass them to the overloads that take raw
 * values. The attachment check writes a debug line whenever it filters a file.
 */
using NLog;
using System.IO;

namespace MelveVia.Migrate.Migration.Core;

public static partial class AppointmentFilter
{
    private static readonly ILogger _logger = LogManager.GetLogger("ApiStatistics");

    public static bool CheckAppointmentDateIsInRange(Configuration configuration, InternalRepeatingItem appointment)
    {
        return CheckAppointmentDateIsInRange(configuration, appointment.Id, appointment.Title,
            appointment.RecurranceRule, appointment.StartDate);
    }

    public static bool CheckAttachmentExtensionFiltered(Configuration configuration, ItemAttachment attachment)
    {
        return CheckAttachmentExtensionFiltered(configuration, attachment.Id, attachment.FileName);
    }

    /// <summary>
    /// Only extensions are compared, ignoring case, so an excluded entry ".PDF" filters
    /// "report.pdf", and so does an entry "old.pdf", because each entry also goes through
    /// Path.GetExtension. An empty exclusion list returns false.
    /// </summary>
    public static bool CheckAttachmentExtensionFiltered(Configuration configuration, string id,
        string fileName)
    {
        var filtered = configuration.ExcludeAppointmentAttachmentExtensions.Any(c =>
            string.Equals(Path.GetExtension(c), Path.GetExtension(fileName), StringComparison.OrdinalIgnoreCase));
        if (filtered)
            _logger.Debug("Item {0} attachment name {1} extension {2} has been filtered", id, fileName,
                Path.GetExtension(fileName));
        return filtered;
    }
}
