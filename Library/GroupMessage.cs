using System.Collections.Generic;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS;
using Independentsoft.Exchange;
using Constants = MelveVia.Migrate.Migration.ExchangeWS.Constants;

/// <summary>
/// Wraps an Exchange item that stands for a group so it can go through the usual import pipeline.
/// </summary>
internal sealed class GroupMessage : ImportMessageBase
{
    /// <summary>
    /// Exchange item of the group
    /// </summary>
    private Item mPublicFolder;

    public GroupMessage(string entryId, int itemType) : base(entryId, itemType)
    {
    }

    public Item GetItem()
    {
        return mPublicFolder;
    }

    /// <summary>
    /// Sets the Exchange item of the group
    /// </summary>
    /// <param name="value"></param>
    public void SetItem(Item value)
    {
        mPublicFolder = value;
    }

    /// <summary>
    /// Creates an InternalGroup from an Exchange WS item
    /// </summary>
    /// <param name="configuration"></param>
    /// <param name="groupFolder"></param>
    /// <param name="name"></param>
    /// <param name="addressBook"></param>
    /// <returns>an instance of InternalGroup with the properties retrieved from the Exchange WS item</returns>
    public static InternalGroup CreateGroup(Configuration configuration,
        Item groupFolder, string name, string addressBook)
    {
        // The group name passed in is used for the Id, but Name comes from the item's display
        // name, so the two can differ.
        return new InternalGroup(configuration, name)
        {
            Id = BuildGroupId(groupFolder.ItemId, name),
            Name = groupFolder.DisplayName,
            AddressBook = addressBook
        };
    }

    /// <summary>
    /// Creates group metadata
    /// </summary>
    /// <param name="configuration"></param>
    /// <param name="groupFolder"></param>
    /// <param name="removedDirectories"></param>
    /// <returns>an instance of GroupMessage with metadata</returns>
    public static GroupMessage CreateGroupMessage(Configuration configuration, InternalGroup groupFolder, List<Item> removedDirectories)
    {
        // The item type passed is 0; the Id is the InternalGroup Id built by BuildGroupId.
        var exchangeGroupFolder = new GroupMessage(groupFolder.Id, 0);
        exchangeGroupFolder.SetItem(ItemBodyBuilder.CreateItem(groupFolder.Name, removedDirectories, configuration.MigrationPlatformImport));

        // The metadata id is stored as an extended property so a later run can find and skip this
        // group item.
        exchangeGroupFolder.GetItem()
            .ExtendedProperties.Add(new ExtendedProperty(new PropertyName(Constants.MetadataId), StringUtil.GetTagOrMd5(groupFolder.GetMetadataId())));
        return exchangeGroupFolder;
    }

    /// <summary>
    /// Creates group metadata
    /// </summary>
    /// <param name="configuration"></param>
    /// <param name="groupFolder"></param>
    /// <returns>an instance of GroupMessage with metadata</returns>
    public static GroupMessage CreateGroupMessage(Configuration configuration, InternalGroup groupFolder)
    {
        // With no removed directories, an empty list is passed instead of null.
        return CreateGroupMessage(configuration, groupFolder, new List<Item>());
    }

    /// <param name="itemId"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public static string BuildGroupId(ItemId itemId, string name)
    {
        // An item id "AAA" and name "Sales" give "AAA>Sales". A name containing ">" makes the
        // split point ambiguous.
        return string.Format("{0}>{1}", itemId.Id, name);
    }
}
