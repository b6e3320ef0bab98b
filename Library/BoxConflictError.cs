/*
 * Models a Box conflict error whose context_info carries conflict details, and extends the base
 * text form with those details when they are present.
 */
using MelveVia.Migrate.Migration.Box;
using MelveVia.Migrate.Migration.Box.Models;
using Newtonsoft.Json;

internal sealed class BoxConflictError : BoxError
{
    private BoxConflictErrorContextInfo _contextInfo;

    public BoxConflictError()
    {
    }

    [JsonPropertyAttribute("context_info")]
    public BoxConflictErrorContextInfo ContextInfo
    {
        get
        {
            return _contextInfo;
        }

        set
        {
            _contextInfo = value;
        }
    }

    public override string ToString()
    {
        string suffix;
        // With no context info the base text is returned unchanged; otherwise a resolved string
        // and the context info's own text are appended to it.
        if (ContextInfo == null)
        {
            suffix = string.Empty;
        }
        else
        {
            suffix = $"{StringResolver.Resolve(-1142969408)}{ContextInfo}";
        }

        return base.ToString() + suffix;
    }
}
