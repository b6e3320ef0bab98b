/*
 * Bit flags over a 64-bit mask, one bit per on-premises SharePoint permission, combined with
 * bitwise OR; for example ViewListItems | OpenItems is 0x1 | 0x20 = 0x21. EmptyMask is zero, while
 * FullMask sets bits 0 to 62, so it includes every named flag up to EnumeratePermissions at bit
 * 62.
 */
using System;

namespace MelveVia.Migrate.Migration.SharePoint;

[Flags]
public enum SharePointOnPremiseBasePermissions : ulong
{
    EmptyMask = 0x0,
    ViewListItems = 0x1,
    AddListItems = 0x2,
    EditListItems = 0x4,
    DeleteListItems = 0x8,
    ApproveItems = 0x10,
    OpenItems = 0x20,
    ViewVersions = 0x40,
    DeleteVersions = 0x80,
    CancelCheckout = 0x100,
    ManagePersonalViews = 0x200,
    ManageLists = 0x800,
    ViewFormPages = 0x1000,
    Open = 0x10000,
    ViewPages = 0x20000,
    AddAndCustomizePages = 0x40000,
    ApplyThemeAndBorder = 0x80000,
    ApplyStyleSheets = 0x100000,
    ViewUsageData = 0x200000,
    CreateSSCSite = 0x400000,
    ManageSubwebs = 0x800000,
    CreateGroups = 0x1000000,
    ManagePermissions = 0x2000000,
    BrowseDirectories = 0x4000000,
    BrowseUserInfo = 0x8000000,
    AddDelPrivateWebParts = 0x10000000,
    UpdatePersonalWebParts = 0x20000000,
    ManageWeb = 0x40000000,
    /// <summary>
    /// Values jump from bit 30 to bit 36 here; bits in that gap have no names.
    /// </summary>
    UseClientIntegration = 0x1000000000,
    UseRemoteAPIs = 0x2000000000,
    ManageAlerts = 0x4000000000,
    CreateAlerts = 0x8000000000,
    EditMyUserInfo = 0x10000000000,
    EnumeratePermissions = 0x4000000000000000,
    FullMask = 0x7FFFFFFFFFFFFFFF
}
