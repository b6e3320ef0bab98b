internal sealed class RequestSettings
{
    private string _mappedMember = null!;
    private string _originalMember = null!;
    private bool _matchesAuthEmail;

    /// <summary>
    /// The arguments come in reverse field order. The last argument becomes the mapped member, and
    /// the first argument becomes the match flag.
    /// </summary>
    internal RequestSettings(bool matchesAuthEmail, string originalMember, string mappedMember)
    {
        SetMappedMember(mappedMember);
        SetOriginalMember(originalMember);
        SetMatchesAuthEmail(matchesAuthEmail);
    }

    internal string GetMappedMember()
    {
        return _mappedMember;
    }

    internal void SetMappedMember(string value)
    {
        _mappedMember = value;
    }

    internal string GetOriginalMember()
    {
        return _originalMember;
    }

    internal void SetOriginalMember(string value)
    {
        _originalMember = value;
    }

    internal bool GetMatchesAuthEmail()
    {
        return _matchesAuthEmail;
    }

    internal void SetMatchesAuthEmail(bool value)
    {
        _matchesAuthEmail = value;
    }
}
