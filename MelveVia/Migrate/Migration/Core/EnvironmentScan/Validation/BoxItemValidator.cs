/*
 * Checks a Box report item for external collaborators and for one specific file extension, adding
 * a limitation for each hit.
 */
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Validation;

public class BoxItemValidator : AbstractScanItemValidator
{
    public override List<LimitationData> Validate(ReportItemBase item)
    {
        this.Init(item);
        // This is a direct cast, so a non-Box item throws InvalidCastException after Init has
        // already reset the state.
        var boxItem = (Box.BoxReportItem)item;

        var externalCollaborators = boxItem.ExternalCollaborators;
        // A null collaborator list is treated the same as an empty one.
        if (externalCollaborators != null && externalCollaborators.Any())
        {
            _result.Add(new LimitationData(LimitationState.Permissions, el.azs(266294291)));
        }

        string fileExtension = MelveVia.Migrate.Common.StringUtil.GetExtensionSafe(boxItem.ItemName);
        // string.Equals with one string argument is ordinal and case-sensitive, so only an exact
        // extension match is flagged.
        if (!string.IsNullOrEmpty(fileExtension) && fileExtension.Equals(el.azs(266294267)))
        {
            _result.Add(new LimitationData(LimitationState.Invalid, el.azs(266294250)));
        }

        return _result;
    }
}
