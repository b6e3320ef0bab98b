/*
 * Pairs a label with a value of any value type T, with both set by the constructor.
 */
namespace MelveVia.Web.API.DTO;

public class FilterItem<T> where T : struct
{
    public FilterItem(string label, T value)
    {
        Label = label;
        Value = value;
    }

    public string Label { get; set; } = string.Empty;

    public T Value { get; set; }
}
