/*
 * Builds distribution-list items and their member properties for Exchange import. Each source item
 * is turned into two parallel values: a key built from its entry id, and its member value from
 * GetMemberValue. BuildItemProperties returns just these as two extended properties, while
 * CreateItem also makes a list item for the target platform, adds the name-derived tag properties,
 * and then attaches the same two member properties.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Independentsoft.Exchange;
using NLog;

#region class

internal sealed partial class ItemBodyBuilder
{
    #region members

    private static Logger _logger = LogManager.GetLogger(StringResolver.GetString(1588474072));

    #endregion

    #region constructors

    public ItemBodyBuilder()
    {
    }

    #endregion

    #region private methods

    /// <summary>
    /// The key is built in hex and then turned back into base64. A resolved hex header, then the
    /// type- and version-dependent prefix, then the hex of the decoded entry id are joined and
    /// converted back to bytes. An entry id that is not valid base64 makes Convert.FromBase64String
    /// throw a FormatException.
    /// </summary>
    private static string GetDistributionKeyFromCachedDistribution(Item ewsCachedDistribution, int version)
    {
        _logger.Debug(string.Format(StringResolver.GetString(1588474043), ewsCachedDistribution.EntryId));
        return Convert.ToBase64String(StringUtil.HexStringToByteArray(StringResolver.GetString(1588473998) + GetEntryIdPrefix(ewsCachedDistribution, version) + StringUtil.ToHexString(Convert.FromBase64String(ewsCachedDistribution.EntryId))));
    }

    /// <summary>
    /// Only contacts depend on version: 2 and 3 get their own prefixes, and any other value,
    /// including the 1 that this class passes, gets the default. Distribution lists get a fixed
    /// prefix, and all other item types share the contact default.
    /// </summary>
    private static string GetEntryIdPrefix(Item ewsItem, int version)
    {
        if (ewsItem is Contact)
        {
            switch (version)
            {
                case 2:
                    return StringResolver.GetString(1588474207);
                case 3:
                    return StringResolver.GetString(1588474198);
                default:
                    return StringResolver.GetString(1588474189);
            }
        }
        else if (ewsItem is DistributionList)
        {
            return StringResolver.GetString(1588474180);
        }
        else
        {
            return StringResolver.GetString(1588474189);
        }
    }
    #endregion

    #region public methods
    /// <summary>
    /// Entry ids and member values are added in the same loop, so index i of both lists refers to
    /// the same source item. With an empty input list, the result is an empty property list rather
    /// than two empty properties.
    /// </summary>
    public static List<Property> BuildItemProperties(List<Item> distributionsList)
    {
        List<Property> properties = new List<Property>();
        List<string> entryids = new List<string>();
        List<string> subvalues = new List<string>();
        foreach (Item item in distributionsList)
        {
            entryids.Add(GetDistributionKeyFromCachedDistribution(item, version: 1));
            subvalues.Add(GetMemberValue(item));
        }
        if (entryids.Count > 0)
        {
            properties.Add(new ExtendedProperty(PropertyDefinitions.CommonIntegerIdA, entryids));
            properties.Add(new ExtendedProperty(PropertyDefinitions.CommonIntegerIdB, subvalues));
        }
        return properties;
    }

    public static Item CreateItem(string distroName, List<Item> distributionsList, MigrationPlatformImport platformImport)
    {
        Item newDistribution = null;
        // Exchange versions newer than 2007 and any unrecognized platform get a DistributionList.
        // Only Exchange 2003 SP2 gets a plain Message with a custom item class instead.
        if (PlatformVersionHelper.IsExchangeWSImportVersionNewerThan2007(platformImport))
        {
            newDistribution = new DistributionList();
        }
        else if (platformImport == MigrationPlatformImport.ExchangeWS2003SP2)
        {
            newDistribution = new Message() { ItemClass = StringResolver.GetString(1588479154) };
        }
        else
        {
            newDistribution = new DistributionList();
        }
        newDistribution.Subject = distroName;
        newDistribution.Body = new Body(distroName, BodyType.Text);
        List<string> entryids = new List<string>();
        List<string> subvalues = new List<string>();
        foreach (Item item in distributionsList)
        {
            entryids.Add(GetDistributionKeyFromCachedDistribution(item, version: 1));
            subvalues.Add(GetMemberValue(item));
        }
        // The same GetTagOrMd5 value of the list name is written to all three tag properties.
        newDistribution.ExtendedProperties.Add(new ExtendedProperty() { PropertyPath = PropertyDefinitions.DisplayNameTag, Value = StringUtil.GetTagOrMd5(distroName) });
        newDistribution.ExtendedProperties.Add(new ExtendedProperty() { PropertyPath = PropertyDefinitions.CommonLongIdA, Value = StringUtil.GetTagOrMd5(distroName) });
        newDistribution.ExtendedProperties.Add(new ExtendedProperty() { PropertyPath = PropertyDefinitions.CommonLongIdB, Value = StringUtil.GetTagOrMd5(distroName) });
        // The member properties are added only when there is at least one member, matching
        // BuildItemProperties.
        if (entryids.Count > 0)
        {
            newDistribution.ExtendedProperties.Add(new ExtendedProperty(PropertyDefinitions.CommonIntegerIdA, entryids));
            newDistribution.ExtendedProperties.Add(new ExtendedProperty(PropertyDefinitions.CommonIntegerIdB, subvalues));
        }
        return newDistribution;
    }

    #endregion
}
#endregion
