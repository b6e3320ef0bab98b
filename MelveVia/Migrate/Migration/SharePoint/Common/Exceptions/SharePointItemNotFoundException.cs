using System;

namespace MelveVia.Migrate.Migration.SharePoint.Common.Exceptions;

/// <summary>
/// Exception is thrown when searched item cannot be found by defined rules.
/// </summary>
[Serializable]
public class SharePointItemNotFoundException : SharePointExporterException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SharePointItemNotFoundException" /> class.
    /// </summary>
    public SharePointItemNotFoundException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
