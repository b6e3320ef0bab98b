using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint;

namespace MelveVia.Migrate.Migration.Microsoft.Models;

/// <summary>
/// Callback shapes for library reads; the two bool-returning delegates let the handler report a
/// result per item.
/// </summary>
public class Delegates
{
    /// <summary>
    /// Represents a delegate that processes a list of <see cref="InternalSharePointItem"/> synchronously. 
    /// </summary>
    public delegate void PreProcessDelegate(List<InternalSharePointItem> item);

    /// <summary>
    /// Represents a delegate that processes an <see cref="InternalSharePointItem"/> synchronously.
    /// </summary>
    /// <param name="item"></param>
    public delegate bool ProcessOneDriveItemDelegate(InternalSharePointItem item);
    
    /// <summary>
    /// Is called when a report item is received
    /// </summary>
    public delegate bool ProcessReportItemDelegate(InternalSharePointList library, InternalSharePointItem reportItem, SharePointScanProcessUserContext context);
}
