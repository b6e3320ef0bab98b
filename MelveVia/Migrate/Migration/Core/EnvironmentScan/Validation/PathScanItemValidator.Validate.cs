using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Validation
{
    // The entry point of PathScanItemValidator.
    public partial class PathScanItemValidator
    {
        /// <summary>
        /// Resets the findings for the item, records its path (Path, and PathToValidate as the
        /// path the message names) and runs the root-folder clash check.
        /// </summary>
        public override List<LimitationData> Validate(ReportItemBase item)
        {
            Init(item);
            Path = item.Path;
            PathToValidate = item.Path;
            ValidatePath(item);
            return _result;
        }
    }
}
