/*
 * Checks a label name against a length limit and returns an error message for a null, empty or
 * over-long name, or null when the name passes; only the over-long case is also logged.
 */
namespace MelveVia.Migrate.Migration.Google;

public static class LabelNameValidator
{
    private const int MaxLabelNameLength = 225;

    private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger(nameof(LabelNameValidator));
    
    public static string ValidateLength(string labelName)
    {
        if (string.IsNullOrEmpty(labelName))
        {
            return "Label name is null or empty";
        }
        if (labelName.Length > MaxLabelNameLength)
        {
            _logger.Error("Label name exceeds Gmail's {MaxLength} character limit: Length={ActualLength}, Name=\"{LabelName}\"",
                MaxLabelNameLength, labelName.Length, labelName);
            return $"Label name exceeds Gmail's {MaxLabelNameLength} character limit (actual length: {labelName.Length})";
        }
        // A null result tells the caller the name is acceptable.
        return null;
    }
}
