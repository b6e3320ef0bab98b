/*
 * Checks a Google Drive item for multiple parents, for being a Google document and for external
 * sharing. Each hit adds its own limitation, so any combination can appear together.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Validation;

public class GoogleDriveExchangeScanItemValidator : AbstractScanItemValidator
{
    public GoogleDriveExchangeScanItemValidator()
    {
    }

    public override List<LimitationData> Validate(ReportItemBase item)
    {
        this.Init(item);
        // This is a direct cast, so a non-Drive item throws InvalidCastException after Init has
        // run.
        GoogleDrive.DriveReportItem driveItem = (GoogleDrive.DriveReportItem)item;

        // A null list or a single parent passes; two or more parents are flagged.
        if (driveItem.ParentIds != null && driveItem.ParentIds.Count > 1)
        {
            _result.Add(new LimitationData(LimitationState.Parents, el.azs(266293838)));
        }

        if (driveItem.IsGoogleDocument)
        {
            _result.Add(new LimitationData(LimitationState.UnknownSize, el.azs(266293745)));
        }

        if (driveItem.IsExternallyShared)
        {
            _result.Add(new LimitationData(LimitationState.Permissions, el.azs(266294291)));
        }

        return _result;
    }
}
