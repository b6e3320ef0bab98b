/*
 * Disposable cache of folder permission summaries keyed by unique id: store a summary from an
 * item, test for or fetch it by id, mark an id exported with inheritance disabled, or analyze an
 * item on demand.
 */
using System;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Models;
using static MelveVia.Migrate.Migration.Microsoft.Models.Delegates;
using MelveVia.Migrate.Migration.SharePoint.Models;

namespace MelveVia.Migrate.Migration.SharePoint.Interfaces;

public interface ISharePointPermissionCache : IDisposable
{
    TransformationAnalysis AnalyzeFolderOnDemand(InternalSharePointItem currentItem);

    void StoreFolderSummary(InternalSharePointItem item);

    bool ContainsFolderSummary(string uniqueId);

    SharePointFolderPermissionSummary GetFolderSummary(string uniqueId);

    void MarkExportedWithInheritedPermissionsDisabled(string uniqueId);
}
