/*
 * Attribute form of AuditFilter. It names AuditFilter as the filter type and keeps Arguments in
 * step with the info key, the optional error key and the path list. The framework then builds
 * AuditFilter from those values plus an audit manager taken from services.
 */
using System;
using MelveVia.Migrate.Common;
using Microsoft.AspNetCore.Mvc;

namespace MelveVia.Web.API.Filters;

public class AuditTypeFilter : TypeFilterAttribute
{
    #region PrivateMembers

    private readonly string m_MessageInfoKey;
    private readonly string m_MessageErrorKey;
    /// <summary>
    /// Starts empty rather than null, so Arguments built in a constructor already pass
    /// AuditFilter's null check.
    /// </summary>
    private string[] m_MessageArgs = Array.Empty<string>();

    #endregion


    #region Constructor

    public AuditTypeFilter(string messageInfoKey) : base(typeof(AuditFilter))
    {   
        ThrowIf.Argument.IsEmpty(messageInfoKey, nameof(messageInfoKey));
        m_MessageInfoKey = messageInfoKey;
        BuildArguments();
    }


    public AuditTypeFilter(string messageInfoKey, string messageErrorKey) : base(typeof(AuditFilter))
    {
        ThrowIf.Argument.IsEmpty(messageInfoKey, nameof(messageInfoKey));
        ThrowIf.Argument.IsEmpty(messageErrorKey, nameof(messageErrorKey));
        m_MessageInfoKey = messageInfoKey;
        m_MessageErrorKey = messageErrorKey;
        BuildArguments();
    }

    #endregion


    #region Public Properties

    /// <summary>
    ///     Expressions resolved against the current action arguments by <see cref="AuditFilter" />.
    ///     Supports simple dotted property paths.
    /// </summary>
    public string[] MessageArgs
    {
        get => m_MessageArgs;
        // Named attribute values such as MessageArgs = new[] { "Name" } are assigned after the
        // constructor runs, so Arguments is rebuilt here. Null becomes an empty array.
        set
        {
            m_MessageArgs = value ?? Array.Empty<string>();
            BuildArguments();
        }
    }

    #endregion


    #region Private Methods

    private void BuildArguments()
    {
        // The error key is left out when it is null, so AuditFilter's messageErrorKey takes its
        // null default and error auditing is off.
        Arguments = m_MessageErrorKey == null
            ? new object[] { m_MessageInfoKey, m_MessageArgs }
            : new object[] { m_MessageInfoKey, m_MessageArgs, m_MessageErrorKey };
    }

    #endregion
}
