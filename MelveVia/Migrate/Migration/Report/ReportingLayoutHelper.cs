/*
 * Builds the settings rows of the migration report by reflecting over Configuration's public
 * properties that carry ReportingLayoutAttribute. Each matching property becomes a
 * ReportingLayoutEntity holding a display name, a formatted value and a sort order. Rows are
 * selected by category, optionally also by subcategory, and optionally only where the property
 * also carries a given attribute type. GetItems repeats the category query once per such filter
 * type and merges the results by display name. The two platform methods map an export or import
 * platform to a list of attribute types of the kind GetItems takes as filters.
 */
using MelveVia.Migrate.Common;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace MelveVia.Migrate.Migration.Report;

using MelveVia.Migrate.Migration.Core;

public static class ReportingLayoutHelper
{
    /// <summary>Do not emit configuration attributes if they have this type of attribute of overridden.</summary>
    private static bool HasDoNotEmitConfigurationAttribute(PropertyInfo property)
    {
        //If attribute is in this list, then it was overridden by a parent class
        return HasDoNotEmitConfigurationAttribute(property, new List<Type>());
    }

    /// <summary>Do not emit configuration attributes if they have this type of attribute of overridden.</summary>
    private static bool HasDoNotEmitConfigurationAttribute(PropertyInfo property, List<Type> doNotCheckTypes)
    {
        // IsSubclassOf is strict, so only types derived from ConfigurationAttribute or
        // ReportingLayoutCategoryAttribute match, not those base types themselves.
        // GetCustomAttributes(true) also returns attributes inherited from overridden members, and
        // any type listed in doNotCheckTypes is ignored. The one-argument overload passes an empty
        // list, so it excludes nothing.
        return property.GetCustomAttributes(true).Any(type =>
            (type.GetType().IsSubclassOf(typeof(ConfigurationAttribute)) || type.GetType().IsSubclassOf(typeof(ReportingLayoutCategoryAttribute)))
            && !doNotCheckTypes.Contains(type.GetType())
        );
    }

    /// <summary>
    /// The category is matched with string equality, so the match is exact and case-sensitive. With
    /// shouldBeOnPropertyToo set, a property must carry that attribute type as well; e.g.
    /// typeof(GMailSettingAttribute) keeps only the Gmail-tagged properties of the category.
    /// </summary>
    public static IOrderedEnumerable<ReportingLayoutEntity> GetAttributesForCategory(Configuration configuration, string category, Type? shouldBeOnPropertyToo = null)
    {
        List<ReportingLayoutEntity> reportingLayoutEntities = new();
        //get all properties with reporting attribute on
        IEnumerable<PropertyInfo> propertyList = typeof(Configuration).GetProperties().Where(x => Attribute.IsDefined(x, typeof(ReportingLayoutAttribute)));
        foreach (PropertyInfo propertyInfo in propertyList)
        {
            // Only the first ReportingLayoutAttribute on the property is used, read with inherit
            // set to false.
            object firstAttribute = propertyInfo.GetCustomAttributes(typeof(ReportingLayoutAttribute), false).First();
            if (firstAttribute is ReportingLayoutAttribute reportingLayoutAttribute)
            {
                if (shouldBeOnPropertyToo == null || Attribute.IsDefined(propertyInfo, shouldBeOnPropertyToo))
                {
                    if (reportingLayoutAttribute.Category == category)
                    {
                        reportingLayoutEntities.Add(RetrieveEntityFromPropertyInfo(configuration, propertyInfo, reportingLayoutAttribute));
                    }
                }
            }
        }

        // Rows are sorted ascending by Order. OrderBy is stable, so rows with equal Order keep the
        // order in which GetProperties returned their properties.
        return reportingLayoutEntities.OrderBy(x => x.Order);
    }

    private static ReportingLayoutEntity RetrieveEntityFromPropertyInfo(Configuration configuration, PropertyInfo propertyInfo, ReportingLayoutAttribute reportingLayoutAttribute)
    {
        string? content = null;
        // Only enum types are subclasses of Enum. A nullable enum property is Nullable<T>, so it
        // falls through to the ToString branch and does not get a description.
        if (propertyInfo.PropertyType.IsSubclassOf(typeof(Enum)))
        {
            content = EnumNameConverter.GetDescription(propertyInfo.PropertyType, propertyInfo.GetValue(configuration));
        }
        else if (propertyInfo.PropertyType == typeof(List<string>))
        {
            // The as cast yields null when the property is unset, and that null goes to
            // GetListString.
            content = StringUtil.GetListString(propertyInfo.GetValue(configuration) as List<string>);
        }
        else if (propertyInfo.PropertyType == typeof(List<NameValueStringPair>))
        {
            content = StringUtil.GetListString(propertyInfo.GetValue(configuration) as List<NameValueStringPair>);
        }
        else
        {
            object? value = propertyInfo.GetValue(configuration);
            // A null value becomes an empty cell rather than throwing. Other values use their
            // default ToString, so numbers and dates follow the current culture.
            content = value != null ? value.ToString() : string.Empty;
        }

        return new ReportingLayoutEntity
        {
            DisplayName = reportingLayoutAttribute.Name,
            Value = content,
            Order = reportingLayoutAttribute.Order
        };
    }


    /// <summary>
    /// Same scan as GetAttributesForCategory, but SubCategory must also match exactly, so a
    /// property with the right category and a different subcategory is skipped.
    /// </summary>
    public static IOrderedEnumerable<ReportingLayoutEntity> GetAttributesForCategoryAndSubCategory(Configuration configuration, string category, string subCategory, Type? shouldBeOnPropertyToo = null)
    {
        List<ReportingLayoutEntity> reportingLayoutEntities = new();
        //get all properties with reporting attribute on
        IEnumerable<PropertyInfo> propertyList = typeof(Configuration).GetProperties().Where(x => Attribute.IsDefined(x, typeof(ReportingLayoutAttribute)));
        foreach (PropertyInfo propertyInfo in propertyList)
        {
            object firstAttribute = propertyInfo.GetCustomAttributes(typeof(ReportingLayoutAttribute), false).First();
            if (firstAttribute is ReportingLayoutAttribute reportingLayoutAttribute)
            {
                if (shouldBeOnPropertyToo == null || Attribute.IsDefined(propertyInfo, shouldBeOnPropertyToo))
                {
                    if (reportingLayoutAttribute.Category == category && reportingLayoutAttribute.SubCategory == subCategory)
                    {
                        reportingLayoutEntities.Add(RetrieveEntityFromPropertyInfo(configuration, propertyInfo, reportingLayoutAttribute));
                    }
                }
            }
        }

        return reportingLayoutEntities.OrderBy(reportingLayoutEntity => reportingLayoutEntity.Order);
    }
    /// <summary>
    /// The rows of one settings section; with extra attribute types, only the properties that
    /// also carry one of them, each property once, in the rows' order.
    /// </summary>
    public static IEnumerable<ReportingLayoutEntity> GetItems(Configuration configuration, string category, List<Type>? extraAttributes)
    {
        // With no filter types the plain category query runs, returning every property of the
        // category.
        if (extraAttributes == null || extraAttributes.Count == 0)
        {
            return GetAttributesForCategory(configuration, category);
        }

        // Example: with GoogleApps and GMailSettingAttribute as filters, a property tagged with
        // both comes back from both queries. GroupBy keeps the first copy per DisplayName, and the
        // final OrderBy restores sort order. Two different properties sharing a DisplayName
        // likewise collapse into one row.
        return extraAttributes.SelectMany(type => GetAttributesForCategory(configuration, category, type))
            .GroupBy(entity => entity.DisplayName).Select(group => group.First()).OrderBy(entity => entity.Order);
    }

    /// <summary>
    /// Each listed export platform maps to its settings-attribute type plus a matching category
    /// type. Unknown yields an empty list, and a platform with no case throws.
    /// </summary>
    public static List<Type> GetAttributesForExportPlatform(MigrationPlatformExport migrationPlatform)
    {
        MigrationPlatformExport test = migrationPlatform;        
        // An Exchange Web Services export platform skips the switch and gets the Exchange list at
        // the end. For any other platform every case returns or throws, so the loop body runs at
        // most once.
        while (!PlatformVersionHelper.IsExchangeWSExportPlatform(test))
        {
            switch (test)
            {
                case MigrationPlatformExport.Unknown:
                    // An empty list makes GetItems skip filtering and return the whole category.
                    return new List<Type>();
                case MigrationPlatformExport.GoogleTakeoutV1:
                    // Takeout V1 combines the Google Cloud Storage settings types with its own
                    // Takeout settings type.
                    return new List<Type>
                        {
                            typeof(GoogleCloudStorageSettingsAttribute),
                            typeof(GoogleTakeoutSettingsAttribute),
                            typeof(GoogleCloudStorage)
                        };
                case MigrationPlatformExport.GoogleV1:
                    return new List<Type>
                        {
                            typeof(GoogleExportSettingAttribute),
                            typeof(GoogleApps),
                            typeof(GMailSettingAttribute),
                        };
                case MigrationPlatformExport.ZimbraV1:
                    return new List<Type>
                        {
                            typeof(ZimbraSettingAttribute),
                            typeof(Zimbra)
                        };
                case MigrationPlatformExport.ImapV1:
                    return new List<Type>
                        {
                            typeof(ImapSettingAttribute),
                            typeof(ImapCategory)
                        };
                case MigrationPlatformExport.LocalV1:
                    return new List<Type>
                        {
                            typeof(FileSystemSettingAttribute),
                            typeof(FileSystem)
                        };
                case MigrationPlatformExport.DropboxV1:
                    return new List<Type>
                        {
                            typeof(DropboxExportSettingAttribute),
                            typeof(DropboxAttribute)
                        };
                case MigrationPlatformExport.BoxV1:
                    return new List<Type>
                        {
                            typeof(BoxExportSettingAttribute),
                            typeof(Box)
                        };
                case MigrationPlatformExport.PstV1:
                    return new List<Type> { typeof(Pst) };
                case MigrationPlatformExport.MailArchiveV1:
                    return new List<Type> { typeof(MailArchive)  };
                // All three SharePoint variants share one list.
                case MigrationPlatformExport.SharePoint:
                case MigrationPlatformExport.SharePointV1:
                case MigrationPlatformExport.SharePointV2:
                    return new List<Type>
                        {
                            typeof(SharePointOnPremiseExportSettingAttribute),
                            typeof(SharePoint)
                        };
                case MigrationPlatformExport.AzureV1:
                    return new List<Type>
                        {
                            typeof(AzureStorageSettingsAttribute),
                            typeof(Azure)
                        };
                case MigrationPlatformExport.AmazonV1:
                    return new List<Type>
                        {
                            typeof(AmazonStorageSettingsAttribute),
                            typeof(Amazon)
                        };
                case MigrationPlatformExport.GoogleCloudPlatformV1:
                    return new List<Type>
                        {
                            typeof(GoogleCloudStorageSettingsAttribute),
                            typeof(GoogleCloudStorage)
                        };
                case MigrationPlatformExport.GoogleVaultV1:
                    // Vault reuses the Google export and Gmail settings types alongside its own
                    // settings and archive types.
                    return new List<Type>
                        {
                            typeof(GoogleExportSettingAttribute),
                            typeof(GMailSettingAttribute),
                            typeof(GoogleVaultSettingAttribute),
                            typeof(GoogleVaultArchive)
                        };
                default:
                    // The exception message is just the platform's enum name.
                    throw new ArgumentException(migrationPlatform.ToString());
            }
        }
        return new List<Type>
                {
                    typeof(ExchangeWsExportSettingAttribute),
                    typeof(ExchangeWs)
                };
    }

    public static List<Type> GetAttributesForImportPlatform(MigrationPlatformImport migrationPlatformImport)
    {
        // Google is checked first, so a platform accepted by both the Google and Exchange
        // predicates gets the Google list.
        if (PlatformVersionHelper.IsGoogleImportPlatform(migrationPlatformImport))
        {
            // Google import shares GoogleApps and GMailSettingAttribute with the Google V1 export
            // list, without that list's export-settings type.
            return new List<Type>
                        {
                            typeof(GoogleApps),
                            typeof(GMailSettingAttribute),
                        };


        }
        else if (PlatformVersionHelper.IsExchangeWSImportPlatform(migrationPlatformImport))
        {
            return new List<Type>
            {
                typeof(ExchangeWsSettingAttribute),
                typeof(ExchangeWs)
            };
        }
        else if (migrationPlatformImport == MigrationPlatformImport.Azure)
        {
            return new List<Type>
                        {
                            typeof(AzureStorageSettingsAttribute),
                            typeof(Azure)
                        };
        }
        else if (migrationPlatformImport == MigrationPlatformImport.Amazon)
        {
            return new List<Type>
                        {
                            typeof(AmazonStorageSettingsAttribute),
                            typeof(Amazon)
                        };
        }

        else if (migrationPlatformImport == MigrationPlatformImport.GoogleCloudPlatform)
        {
            return new List<Type>
                        {
                            typeof(GoogleCloudStorageSettingsAttribute),
                            typeof(GoogleCloudStorage)
                        };
        }

        // Any import platform not covered above throws with its enum name as the message.
        throw new ArgumentException(migrationPlatformImport.ToString());
    }
}
