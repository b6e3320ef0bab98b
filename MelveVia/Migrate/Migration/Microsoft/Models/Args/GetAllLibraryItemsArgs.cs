/*
 * Carries the inputs for reading the items of a SharePoint library. The constructor fixes the site
 * URL, list id and export batch size, and everything else is a settable field for callbacks,
 * paging, statistics, user context and flags. The batch size comes from the configuration: the
 * on-premise value when the configuration reports on-premise SharePoint, otherwise the online
 * value. SiteUrl and BatchSizeExport have no setters, so they keep their construction values;
 * ListUniqueId is checked at construction, but its setter can replace it later without that check.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint;
using System.Collections.Generic;
using static MelveVia.Migrate.Migration.Microsoft.Models.Delegates;

namespace MelveVia.Migrate.Migration.Microsoft.Models.Args;

public class GetAllLibraryItemsArgs
{
    private bool _isEnvironmentScan;
    private readonly int _batchSizeExport;
    private InternalSharePointList _library;
    private string _listUniqueId;
    private ProcessReportItemDelegate _processReportItem;
    private ProcessOneDriveItemDelegate _processItem;
    private int _retryCount;
    private readonly string _siteUrl;
    private IUserStatistics _statistics;
    private bool _testRead;
    private SharePointScanProcessUserContext _userContext;
    private string _pagingInfo;
    private string _userId;
    private SharePointDocumentLibrary _sharePointDocumentLibrary;
    private string _listServerRelativeUrl;
    private string _googleFolder;
    private bool _isGoogle;
    private PreProcessDelegate _preProcess;
    /// <summary>
    /// Starts as an empty list rather than null, so callers can add field names without creating
    /// one; the setter can still replace it with null.
    /// </summary>
    private List<string> _customFields = new();
    /// <summary>
    /// Defaults to true, so the description column is included unless a caller turns it off.
    /// </summary>
    private bool includeDescriptionColumn = true;

    public GetAllLibraryItemsArgs(Configuration configuration, string listUniqueId, string siteUrl)
    {
        // An empty site URL or list id fails here, before the configuration is read.
        ThrowIf.Argument.IsEmpty(siteUrl);
        ThrowIf.Argument.IsEmpty(listUniqueId);

        ListUniqueId = listUniqueId;
        _siteUrl = siteUrl;
        // Copied once into a readonly field, so later changes to the configuration do not change
        // BatchSizeExport.
        _batchSizeExport = configuration.IsSharePointOnPremise()
            ? configuration.SharePointOnPremiseBatchSizeExport
            : configuration.SharePointBatchSizeExport;
    }

    public bool IsEnvironmentScan { get => _isEnvironmentScan; set => _isEnvironmentScan = value; }

    public int BatchSizeExport => _batchSizeExport;

    public InternalSharePointList Library { get => _library; set => _library = value; }

    public string ListUniqueId { get => _listUniqueId; set => _listUniqueId = value; }

    public ProcessReportItemDelegate ProcessReportItem { get => _processReportItem; set => _processReportItem = value; }

    public ProcessOneDriveItemDelegate ProcessItem { get => _processItem; set => _processItem = value; }

    public int RetryCount { get => _retryCount; set => _retryCount = value; }

    public string SiteUrl => _siteUrl;

    public IUserStatistics Statistics { get => _statistics; set => _statistics = value; }

    public bool TestRead { get => _testRead; set => _testRead = value; }

    public SharePointScanProcessUserContext UserContext { get => _userContext; set => _userContext = value; }

    public string PagingInfo { get => _pagingInfo; set => _pagingInfo = value; }

    public string UserId { get => _userId; set => _userId = value; }

    public SharePointDocumentLibrary SharePointDocumentLibrary { get => _sharePointDocumentLibrary; set => _sharePointDocumentLibrary = value; }

    public string ListServerRelativeUrl { get => _listServerRelativeUrl; set => _listServerRelativeUrl = value; }

    public string GoogleFolder { get => _googleFolder; set => _googleFolder = value; }

    public bool IsGoogle { get => _isGoogle; set => _isGoogle = value; }
    public PreProcessDelegate PreProcess { get => _preProcess; set => _preProcess = value; }
    public List<string> CustomFields { get => _customFields; set => _customFields = value; }
    public bool IncludeDescriptionColumn { get => includeDescriptionColumn; set => includeDescriptionColumn = value; }
}
