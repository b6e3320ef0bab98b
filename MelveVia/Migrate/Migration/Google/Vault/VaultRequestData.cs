/*
 * Carries the identifiers and inputs for one Vault request: a user, matter, export, export search
 * query and hold data. Each is a plain get/set property over a private field with no checks, so
 * any of them may be null.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google.Vault;

public class VaultRequestData
{
    private string _userIdentifier;
    private string _matterId;
    private string _exportId;
    private VaultExportSearchQuery _exportQuery;
    private HoldData _holdData;

    public VaultRequestData()
    {

    }

    public string UserIdentifier
    {
        get => _userIdentifier;
        set => _userIdentifier = value;
    }

    public string MatterId
    {
        get => _matterId;
        set => _matterId = value;
    }

    public string ExportId
    {
        get => _exportId;
        set => _exportId = value;
    }

    public VaultExportSearchQuery ExportQuery
    {
        get => _exportQuery;
        set => _exportQuery = value;
    }

    public HoldData HoldData
    {
        get => _holdData;
        set => _holdData = value;
    }
}
