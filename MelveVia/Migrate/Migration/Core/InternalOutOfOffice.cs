/*
 * Carries a user's automatic-reply settings: an external audience, an on/off/scheduled state,
 * internal and external reply texts in plain and HTML form, their languages, a subject, and start
 * and end times kept as strings. Each instance gets a fresh GUID as its Id. Unset fields default
 * to the Enabled state, the All audience and empty strings rather than null.
 */
using System;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core;

public class InternalOutOfOffice : InternalValueBase
{
    public InternalOutOfOffice(Configuration configuration)
        : base(configuration)
    {
        // Every construction draws a new GUID, so instances built here start with distinct Ids.
        Id = Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Reading always yields an empty string and writing always throws NotSupportedException, so
    /// any code that assigns ExtraInfo fails at run time.
    /// </summary>
    [NotPersistable]
    public string ExtraInfo
    {
        get
        {
            return string.Empty;
        }

        set
        {
            throw new NotSupportedException("ExtraInfo");
        }
    }

    private ExternalAudience _Audience = ExternalAudience.All;
    private OutOfOfficeState _State = OutOfOfficeState.Enabled;
    private string _InternalReply = string.Empty;
    private string _InternalReplyHtml = string.Empty;
    private string _ExternalReply = string.Empty;
    private string _ExternalReplyHtml = string.Empty;
    private string _StartTime = string.Empty;
    private string _EndTime = string.Empty;
    private string _InternalReplyLanguage = string.Empty;
    private string _ExternalReplyLanguage = string.Empty;
    private string _Subject = string.Empty;

    /// <summary>
    /// KnownExternal shares the value of Known, so parsing either name gives the same value, and a
    /// switch cannot list both as separate cases.
    /// </summary>
    public enum ExternalAudience
    {
        None,
        Known,
        All,

        // Other spellings that callers use for the values above.
        KnownExternal = Known,
    }

    /// <summary>
    /// NotSpecified takes the next value after Scheduled, 3, so it is a distinct state rather than
    /// an alias.
    /// </summary>
    public enum OutOfOfficeState
    {
        Disabled,
        Enabled,
        Scheduled,

        // Values that callers name and that had no member of their own.
        NotSpecified = 3,
    }

    public ExternalAudience Audience
    {
        get { return _Audience; }
        set { _Audience = value; }
    }

    public OutOfOfficeState State
    {
        get { return _State; }
        set { _State = value; }
    }

    [LongText(true)]
    public string InternalReply
    {
        get { return _InternalReply; }
        set { _InternalReply = value; }
    }

    [LongText(true)]
    public string InternalReplyHtml
    {
        get { return _InternalReplyHtml; }
        set { _InternalReplyHtml = value; }
    }

    [LongText(true)]
    public string ExternalReply
    {
        get { return _ExternalReply; }
        set { _ExternalReply = value; }
    }

    [LongText(true)]
    public string ExternalReplyHtml
    {
        get { return _ExternalReplyHtml; }
        set { _ExternalReplyHtml = value; }
    }

    public string StartTime
    {
        get { return _StartTime; }
        set { _StartTime = value; }
    }

    public string EndTime
    {
        get { return _EndTime; }
        set { _EndTime = value; }
    }

    public string InternalReplyLanguage
    {
        get { return _InternalReplyLanguage; }
        set { _InternalReplyLanguage = value; }
    }

    public string ExternalReplyLanguage
    {
        get { return _ExternalReplyLanguage; }
        set { _ExternalReplyLanguage = value; }
    }

    public string Subject
    {
        get { return _Subject; }
        set { _Subject = value; }
    }
}
