/*
 * Supplies the property paths to request when fetching items, contacts, tasks, appointments and
 * folders from the web service. Each list is a static field built once when the type initializes,
 * and several of them copy another type's list at that moment and append extra properties. The
 * getters return those fields as they are, while BuildPropertyPaths builds a new list from the
 * copied hash-set list plus extended properties named in the configuration.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Independentsoft.Exchange;

/// <summary>
/// Fixed lists of properties to request per item kind; the getters return the shared lists
/// themselves, so callers must not change them.
/// </summary>
internal sealed class ItemPropertyPathCatalog
{
    #region Consts
    /// <summary>
    /// Holds six paths: the generic item properties plus the message sent time and the appointment
    /// start time.
    /// </summary>
    readonly static List<PropertyPath> BasicPropertyPaths = new () { ItemPropertyPath.ItemId, ItemPropertyPath.ItemClass, ItemPropertyPath.DisplayName, ItemPropertyPath.Subject, MessagePropertyPath.SentTime, AppointmentPropertyPath.StartTime };
    /// <summary>
    /// Copies the basic list and adds the sent time again, so that path appears twice.
    /// </summary>
    readonly static List<PropertyPath> BasicMessagePropertyPaths = new List<PropertyPath>(BasicPropertyPaths) { MessagePropertyPath.SentTime };
    /// <summary>
    /// Mixes named item paths with property definitions for sensitivity, attachment flag, subject
    /// prefix and reminder time.
    /// </summary>
    readonly static List<PropertyPath> ItemGetItemsPropertyPaths = new () { ItemPropertyPath.ItemId, ItemPropertyPath.ItemClass, PropertyDefinitions.SensitivityIdA, PropertyDefinitions.AttachmentFlagTag, PropertyDefinitions.SubjectPrefixTag, PropertyDefinitions.ReminderTimeId };
    readonly static List<PropertyPath> ItemDataPropertyPaths = new () { PropertyDefinitions.SensitivityIdA, PropertyDefinitions.ImportanceIdA, MapiPropertyTag.PR_MESSAGE_DELIVERY_TIME, MapiPropertyTag.PR_CLIENT_SUBMIT_TIME, MapiPropertyTag.PR_MESSAGE_FLAGS, PropertyDefinitions.ReminderSignalTimeId };
    /// <summary>
    /// Holds the same six paths as the item data list, in the same order, with the internet message
    /// id appended last.
    /// </summary>
    readonly static List<PropertyPath> ItemDataMigrationRepository = new () { PropertyDefinitions.SensitivityIdA, PropertyDefinitions.ImportanceIdA, MapiPropertyTag.PR_MESSAGE_DELIVERY_TIME, MapiPropertyTag.PR_CLIENT_SUBMIT_TIME, MapiPropertyTag.PR_MESSAGE_FLAGS, PropertyDefinitions.ReminderSignalTimeId, MapiPropertyTag.PR_INTERNET_MESSAGE_ID };
    /// <summary>
    /// Copies CmtPropertyPaths once at type initialization, so elements added to that source list
    /// afterwards do not appear here.
    /// </summary>
    readonly static List<PropertyPath> ItemGetHashSetPropertyPaths = new List<PropertyPath>(MessagePropertyPath.CmtPropertyPaths);
    /// <summary>
    /// Starts from every contact path and appends the content class property.
    /// </summary>
    readonly static List<PropertyPath> ContactGetAllPropertyPaths = new(ContactPropertyPath.AllPropertyPaths)
    {
        PropertyDefinitions.ContentClassId
    };
    /// <summary>
    /// Starts from every task path and appends the import tag property from the folder migrator.
    /// </summary>
    readonly static List<PropertyPath> TaskGetAllPropertyPaths = new(TaskPropertyPath.AllPropertyPaths)
    {
        ExchangeFolderMigrator.ImportTagPropertyId
    };
    /// <summary>
    /// Appends the same six sensitivity, importance, reminder and MAPI time and flag properties as
    /// the item data list, though in a different order.
    /// </summary>
    readonly static List<PropertyPath> AppointmentGetAllPropertyPaths = new List<PropertyPath>(AppointmentPropertyPath.AllPropertyPaths) { PropertyDefinitions.SensitivityIdA, PropertyDefinitions.ImportanceIdA, PropertyDefinitions.ReminderSignalTimeId, MapiPropertyTag.PR_MESSAGE_DELIVERY_TIME, MapiPropertyTag.PR_CLIENT_SUBMIT_TIME, MapiPropertyTag.PR_MESSAGE_FLAGS };
    readonly static List<PropertyPath> FolderChildFolderPropertyPaths = new() { FolderPropertyPath.FolderId, FolderPropertyPath.DisplayName };
    /// <summary>
    /// Covers the subject, the three recipient lists, received time, message id, sender and reply
    /// reference.
    /// </summary>
    readonly static List<PropertyPath> MessageGetMessageStatistics2Properties = new()
    {
        ItemPropertyPath.Subject,
        MessagePropertyPath.ToRecipients,
        MessagePropertyPath.CcRecipients,
        MessagePropertyPath.BccRecipients,
        MessagePropertyPath.ReceivedTime,
        MessagePropertyPath.InternetMessageId,
        MessagePropertyPath.From,
        MessagePropertyPath.InReplyTo
    };
    readonly static List<PropertyPath> ItemGetMigrationRepositoryPropertyPaths = new()
    {
        ItemPropertyPath.ItemClass,
        ItemPropertyPath.ItemId,
        ItemPropertyPath.Size,
        ItemPropertyPath.Subject,
        ItemPropertyPath.CreatedTime,
        ItemPropertyPath.HasAttachments,
        MessagePropertyPath.ReceivedTime,
        MessagePropertyPath.IsDraft
    };
    /// <summary>
    /// Unlike the message summary list, this one has no size or attachment flag but carries start,
    /// end, instance type, recurrence, meeting and sensitivity.
    /// </summary>
    readonly static List<PropertyPath> AppointmentGetMigrationRepositoryPropertyPaths = new()
    {
        ItemPropertyPath.ItemClass,
        ItemPropertyPath.ItemId,
        ItemPropertyPath.Subject,
        AppointmentPropertyPath.StartTime,
        AppointmentPropertyPath.EndTime,
        AppointmentPropertyPath.InstanceType,
        AppointmentPropertyPath.IsRecurring,
        AppointmentPropertyPath.IsMeeting,
        ItemPropertyPath.Sensitivity
    };
    #endregion

    public static List<PropertyPath> GetItemBasicPaths()
    {
        return BasicPropertyPaths;
    }

    public static List<PropertyPath> GetSentTimePaths()
    {
        // The list returned here holds the sent time twice, because its field appends it to a
        // basic list that already has it.
        return BasicMessagePropertyPaths;
    }

    public static List<PropertyPath> GetMessageSyncPaths()
    {
        return ItemGetItemsPropertyPaths;
    }

    /// <summary>
    /// Returns a new list each call, so extra properties from configuration never change the shared
    /// list.
    /// </summary>
    public static List<PropertyPath> BuildPropertyPaths(Configuration conf)
    {
        // Starts from the hash-set list, so those properties always come first and configured ones
        // follow in configuration order.
        List<PropertyPath> tmp = new List<PropertyPath>();
        foreach (PropertyPath item in ItemGetHashSetPropertyPaths)
        {
            tmp.Add(item);
        }
        // Each configured extended property whose type does not parse is skipped, not reported.
        if (conf.ExtendedMapiProperties != null && conf.ExtendedMapiProperties.Count > 0)
        {
            foreach (ExtendedMapiPropertyName item in conf.ExtendedMapiProperties)
            {
                try
                {
                    // Both the property construction and the type parse sit inside the try, so a
                    // failure in either drops only that entry and later entries are still added.
                    tmp.Add(new CustomPropertyName(item.Name, item.Guid) { Type = Enum<MapiPropertyType>.Parse(item.Type) });
                }
                catch (System.Exception)
                {
                    continue;
                }
            }
        }
        // With no extended properties configured, the result is a plain copy of the hash-set list.
        return tmp;
    }

    public static List<PropertyPath> GetMessageFlagPaths()
    {
        return ItemDataPropertyPaths;
    }

    public static List<PropertyPath> GetContactPaths()
    {
        return ContactGetAllPropertyPaths;
    }

    /// <summary>
    /// Unlike GetMessageFlagPaths, this list also requests the internet message id.
    /// </summary>
    public static List<PropertyPath> GetMessageIdPaths()
    {
        return ItemDataMigrationRepository;
    }

    public static List<PropertyPath> GetTaskPaths()
    {
        return TaskGetAllPropertyPaths;
    }

    public static List<PropertyPath> GetAppointmentPaths()
    {
        return AppointmentGetAllPropertyPaths;
    }

    public static List<PropertyPath> GetFolderPaths()
    {
        return FolderChildFolderPropertyPaths;
    }

    public static List<PropertyPath> GetMessageHeaderPaths()
    {
        return MessageGetMessageStatistics2Properties;
    }

    public static List<PropertyPath> GetMessageSummaryPaths()
    {
        return ItemGetMigrationRepositoryPropertyPaths;
    }

    public static List<PropertyPath> GetAppointmentSummaryPaths()
    {
        return AppointmentGetMigrationRepositoryPropertyPaths;
    }
}
