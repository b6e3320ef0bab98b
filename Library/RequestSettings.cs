internal sealed class RequestSettings
{
    private string _firstValue = null!;
    private string _secondValue = null!;
    private bool _flag;

    /// <summary>
    /// The arguments come in reverse field order. The last argument becomes the first value, and
    /// the first argument becomes the flag.
    /// </summary>
    internal RequestSettings(bool flag, string secondValue, string firstValue)
    {
        SetFirstValue(firstValue);
        SetSecondValue(secondValue);
        SetFlag(flag);
    }

    internal string GetFirstValue()
    {
        return _firstValue;
    }

    internal void SetFirstValue(string value)
    {
        _firstValue = value;
    }

    internal string GetSecondValue()
    {
        return _secondValue;
    }

    internal void SetSecondValue(string value)
    {
        _secondValue = value;
    }

    internal bool GetFlag()
    {
        return _flag;
    }

    internal void SetFlag(bool value)
    {
        _flag = value;
    }
}
