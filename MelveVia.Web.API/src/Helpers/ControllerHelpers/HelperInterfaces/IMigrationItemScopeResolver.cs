/*
 * Resolves migration item ids within one configuration: a list of ids gives MigrationItemRef
 * entries, and a single id gives a MigrationItem.
 */
using ObbeNo.DataAccess.Models;
using System;
using System.Collections.Generic;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;

public interface IMigrationItemScopeResolver
{
    List<MigrationItemRef> ResolveOrThrow(Guid configurationId, List<int> migrationItemIds);
    MigrationItem ResolveOrThrow(Guid configurationId, int migrationItemId);
}
