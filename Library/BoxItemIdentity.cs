/*
 * Holds the id and type pair that identifies a Box item in JSON; the type is read and written as
 * its enum member name rather than a number, and stays null when the JSON has no type.
 */
using MelveVia.Migrate.Migration.Box.Models;
using Newtonsoft.Json;

internal sealed class BoxItemIdentity
{
    private string _id;

    private Nullable<BoxType> _type;

    public BoxItemIdentity()
    {
    }

    [JsonPropertyAttribute("id")]
    public string Id
    {
        get
        {
            return _id;
        }

        set
        {
            _id = value;
        }
    }

    [JsonPropertyAttribute("type")]
    [JsonConverterAttribute(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public Nullable<BoxType> Type
    {
        get
        {
            return _type;
        }

        set
        {
            _type = value;
        }
    }
}
