/*
 * Small array helpers that reject null input, plus a read-only pairing of a text label with a
 * DateTime, both set once in the constructor.
 */
using System;

internal static class ArrayUtilities
{
    internal static bool HasElements<T>(T[]? arr)
    {
        // Null throws instead of counting as empty, so callers must pass an existing array.
        if (arr == null) throw new ArgumentNullException();
        return arr.Length != 0;
    }

    internal static T? FirstOrDefaultItem<T>(T[]? arr)
    {
        if (arr == null) throw new ArgumentNullException();
        return arr.Length == 0 ? default : arr[0];
    }
}

internal sealed class NamedTimestamp
{
    private readonly DateTime _timestamp;
    private readonly string _summary;

    public NamedTimestamp(string summary, DateTime dateTime)
    {
        _summary = summary;
        _timestamp = dateTime;

    }

    public DateTime GetTimestamp()
    {
        return _timestamp;
    }

    public string GetLabel()
    {
        return _summary;
    }
}
