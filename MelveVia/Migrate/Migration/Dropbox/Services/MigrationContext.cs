/*
 * Holds the Dropbox acting context and team member id that services read when choosing request
 * headers, plus a path root that stays null until a caller sets it.
 */
using Dropbox.Api.Common;

namespace MelveVia.Migrate.Migration.Dropbox.Services;

public class MigrationContext
{
    private readonly string _teamMemberId;
    private readonly Context _context;
    private PathRoot _pathRoot;

    /// <summary>
    /// Without an explicit id, the member id defaults to "NoneTeamspace".
    /// </summary>
    public MigrationContext(Context context, string teamMemberId = "NoneTeamspace")
    {
        _context = context;
        _teamMemberId = teamMemberId;
    }

    public string TeamMemberId => _teamMemberId;

    public Context Context => _context;

    public PathRoot PathRoot
    {
        get => _pathRoot;
        set => _pathRoot = value;
    }
}
