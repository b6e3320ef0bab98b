using System;

namespace MelveVia.Migrate.Migration.SharePoint.Common.Exceptions;

/// <summary>
/// Exception is thrown when searched item cannot be found by defined rules.
/// </summary>
[Serializable]
public class SharePointListNotFoundException : SharePointExporterException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SharePointListNotFoundException" /> class.
    /// </summary>
    public SharePointListNotFoundException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
