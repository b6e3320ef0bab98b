/*
 * Base class for environment scan objects; it adds a scan type and a user-level error flag to the
 * inherited configuration and database access. The scan type is kept as an enum, but it is
 * serialized only through its string form.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Enums;
using MessagePack;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan;

public class EnvironmentScanInternalBase : InternalBase
{
    public EnvironmentScanInternalBase()
    {
        
    }

    public EnvironmentScanInternalBase(Configuration configuration, string userId, IDbAccess dbAccess = null) :
        base(configuration, userId, dbAccess)
    {
        _configuration = configuration;
        _dbAccess = dbAccess;
            
        // With a null userId, neither UserId nor the accessors are set here. With a userId but no
        // dbAccess, accessors are created for that user.
        if (userId != null)
        {
            UserId = userId;
            if (dbAccess == null)
                CreateDbAccessors(userId);
        }
    }

    /// <summary>
    /// Hidden from MessagePack and JSON, so ScanTypeString is the value that gets written and read
    /// back.
    /// </summary>
    [IgnoreMember]
    [JsonIgnore]
    public ScanType ScanType { get; set; }

    public bool UserLevelError { get; set; }

    public string ScanTypeString
    {
        get { return ScanType.ToString(); }
        // Parsing ignores case. A null value or a name that matches no ScanType member throws.
        set { ScanType = (ScanType)System.Enum.Parse(typeof(ScanType), value, true); }
    }
}
