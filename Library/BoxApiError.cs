/*
 * Models a Box API error body that adds a numeric status and a context object to the base error,
 * read from the JSON keys status and context_info, and can print itself back as JSON.
 */
using MelveVia.Migrate.Migration.Box;
using MelveVia.Migrate.Migration.Box.Models;
using Newtonsoft.Json;

internal sealed class BoxApiError : BoxError
{
    private int _status;

    private BoxErrorContextInfo _contextInfo;

    public BoxApiError()
    {
    }

    [JsonPropertyAttribute("status")]
    public int Status
    {
        get
        {
            return _status;
        }

        set
        {
            _status = value;
        }
    }

    [JsonPropertyAttribute("context_info")]
    public BoxErrorContextInfo ContextInfo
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

    /// <summary>
    /// Serializes the runtime object and drops null-valued properties, so an error without context
    /// info prints with no context_info key at all.
    /// </summary>
    public override string ToString()
    {
        return JsonConvert.SerializeObject(this, new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        });
    }
}
