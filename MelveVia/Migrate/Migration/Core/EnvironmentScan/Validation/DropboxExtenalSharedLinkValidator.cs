/*
 * Flags a Dropbox item as a permissions limitation when its users are not all from the same team.
 */
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Validation;

public class DropboxExtenalSharedLinkValidator : AbstractScanItemValidator
{
    public override List<LimitationData> Validate(ReportItemBase item)
    {
        // The as-cast yields null for a null item or a wrong type, and both then throw
        // InvalidCastException before any state changes.
        var dropboxReportItem = item as Dropbox.DropboxReportItem;
        
        if (dropboxReportItem == null)
        {
            throw new InvalidCastException(el.azs(266293959));
        }
        _result = new List<LimitationData>();
        this.Init(item);

        if (!dropboxReportItem.AllUsersFromSameTeam)
            _result.Add(new LimitationData(LimitationState.Permissions, el.azs(266293858)));

        return _result;
    }
}
