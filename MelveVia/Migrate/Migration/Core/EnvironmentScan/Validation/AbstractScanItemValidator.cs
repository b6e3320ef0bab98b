/*
 * Base for validators that turn one report item into a list of LimitationData. Init resets the
 * shared result list and caches the item and its name in fields, so subclasses call it first, and
 * one instance handles one item at a time.
 */
namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Validation;

public abstract class AbstractScanItemValidator : IScanItemValidator<ReportItemBase>, IScanItemValidator
{
    protected ReportItemBase _item;
    protected string _name;
    protected List<LimitationData> _result;


    public abstract List<LimitationData> Validate(ReportItemBase item);

    /// <summary>
    /// The untyped overload casts directly, so an argument that is not a ReportItemBase throws
    /// InvalidCastException.
    /// </summary>
    public List<LimitationData> Validate(object item)
    {
        return this.Validate((ReportItemBase)item);
    }

    protected virtual void Init(ReportItemBase item)
    {
        _result = new List<LimitationData>();
        _item = item;
        _name = _item.ItemName;
    }

    /// <summary>
    /// Appends a suffix only when the reason is non-blank and the item is a folder; blank reasons
    /// and files come back unchanged. Needs Init to have set _item first.
    /// </summary>
    protected string WrapLimitationConsiderChildEffects(string namingLimitationReason)
    {
        if (!string.IsNullOrWhiteSpace(namingLimitationReason) && _item.IsFolder)
        {
            namingLimitationReason += el.azs(266294365);
        }

        return namingLimitationReason;
    }
}
