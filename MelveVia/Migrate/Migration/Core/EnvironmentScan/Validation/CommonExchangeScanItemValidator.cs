/*
 * Applies name and size checks to any report item. Validate runs four checks in a fixed order, so
 * the limitations appear in that order in the result. Each naming message passes through
 * WrapLimitationConsiderChildEffects, so folder messages get the extra suffix.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Validation;

public class CommonExchangeScanItemValidator : AbstractScanItemValidator
{
    /// <summary>
    /// Built once per instance in the constructor and reused for every item this validator checks.
    /// </summary>
    private Regex _restrictedStringRegex;
    private string[] _restrictedFolderNames = { el.azs(266287294) };
    public CommonExchangeScanItemValidator()
    {
        _restrictedStringRegex = new Regex(el.azs(266294220));
    }

    public override List<LimitationData> Validate(ReportItemBase item)
    {
        this.Init(item);
        CheckRestrictedChars();
        CheckRestrictedNames();
        CheckFileSize();
        CheckRestrictedFolderNames();
        return _result;
    }

    private void CheckRestrictedChars()
    {
        // Every match is collected, so a name containing the same restricted character twice lists
        // it twice in the message.
        var matches = _restrictedStringRegex.Matches(_name);

        if (matches.Count > 0)
        {
            var chars = matches.Cast<Match>().Select(c => c.Value).ToArray();
            var allChars = string.Join(el.azs(266297407), chars);
            _result.Add(new LimitationData(LimitationState.Naming, WrapLimitationConsiderChildEffects(el.azs(266294176) + allChars + el.azs(266287294))));
        }
    }

    private void CheckRestrictedNames()
    {
        // string.Contains with a string argument is ordinal and case-sensitive.
        if (_name.Contains(el.azs(266294128)))
        {
            _result.Add(new LimitationData(LimitationState.Naming, WrapLimitationConsiderChildEffects(el.azs(266288042) + _name + el.azs(266294140))));
        }

        // This uses exact equality and applies to folders only, so a file with the same name
        // passes this check.
        if (_item.IsFolder && _name == el.azs(266294084))
        {
            _result.Add(new LimitationData(LimitationState.Naming, WrapLimitationConsiderChildEffects(el.azs(266294092))));
        }
    }

    private void CheckFileSize()
    {
        // Applies to files only, and the comparison is inclusive: an item exactly at the threshold
        // is flagged, while one byte less is not.
        if (!_item.IsFolder && _item.Size >= 16106119114)
        {
            _result.Add(new LimitationData(LimitationState.Invalid, el.azs(266294057)));
        }
    }

    private void CheckRestrictedFolderNames()
    {
        if (_item.IsFolder)
        {
            foreach (var arName in _restrictedFolderNames)
            {
                // StartsWith with a string argument uses the current culture's comparison. Each
                // matching prefix adds its own limitation.
                if (_name.StartsWith(arName))
                {
                    _result.Add(new LimitationData(LimitationState.Naming, WrapLimitationConsiderChildEffects(el.azs(266294001) + arName + el.azs(266293982))));
                }
            }
        }
    }

    private string Join(MatchCollection mc)
    {
        List<string> chars = mc.Cast<Match>().Select(c => c.Value).ToArray().ToList();
        return string.Join(el.azs(266297407), chars);
    }
}
