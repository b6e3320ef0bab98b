/*
 * Adds a permissions limitation to the result list when the scanned item is a SharePoint report
 * item marked as shared externally. Items of any other type never get this limitation here.
 */
using MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Validation
{
    public class SharePointExternalSharedItemValidator : AbstractScanItemValidator
    {
        public SharePointExternalSharedItemValidator()
        {
            
        }

        public override List<LimitationData> Validate(ReportItemBase item)
        {
            base.Init(item);

            // The type pattern filters to SharePoint items and binds sp in one step, so
            // non-SharePoint items skip the SharedExternally check.
            if (item is SharePointReportItem sp && sp.SharedExternally)
            {
                _result.Add(new LimitationData(LimitationState.Permissions, "File has external shared user."));                
            }

            return _result;
        }        
    }
}
