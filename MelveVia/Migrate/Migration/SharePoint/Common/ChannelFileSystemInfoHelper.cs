/*
 * Stores and reads channel file-system records through a database accessor scoped to one user. The
 * constructor opens that accessor and checks its schema; AddUpdateChannel then either merges into
 * a saved record with the same Id or saves the new one. Before anything is stored, both web URLs
 * are passed through O365GroupHelper.GetSafePrivateSiteUrl. The static reader opens its own
 * accessor and returns every stored record, with shared or private channels ordered after the
 * rest.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

public class ChannelFileSystemInfoHelper
{
    private readonly IDbAccess _dbAccess;
    private readonly Configuration _configuration;

    public ChannelFileSystemInfoHelper(Configuration configuration, string userId)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        _configuration = configuration;
        // The accessor is bound to the record type and user ID given here. Every later Load and
        // Save goes through it, so records belong to this user's store.
        _dbAccess = DbAccessFactory.Create(configuration, typeof(InternalChannelFileSystemInfo), userId);
        // Runs once per helper, before any load or save is issued through the accessor.
        _dbAccess.CheckSchema();
    }

    /// <summary>
    /// Returns the result of the save. A record that already exists is updated rather than
    /// duplicated.
    /// </summary>
    public bool AddUpdateChannel(InternalChannelFileSystemInfo internalChannelFileSystemInfo)
    {
        ThrowIf.Argument.IsNull(internalChannelFileSystemInfo, nameof(internalChannelFileSystemInfo));
        // The incoming source URL is normalised first, so that a new record is saved with its
        // normalised form.
        internalChannelFileSystemInfo.SourceWebUrl = O365GroupHelper.GetSafePrivateSiteUrl(internalChannelFileSystemInfo.SourceWebUrl);
        InternalChannelFileSystemInfo existing =
            new InternalChannelFileSystemInfo(_configuration, internalChannelFileSystemInfo.UserId);
        // Loads into a fresh instance, so the caller's object is left unchanged when a stored
        // record is found.
        if (_dbAccess.Load(existing, internalChannelFileSystemInfo.Id))
        {
            // A stored source URL is kept once it has been set. Only an empty stored value is
            // filled from the incoming one, so the first non-empty source wins.
            existing.SourceWebUrl = string.IsNullOrEmpty(existing.SourceWebUrl)
                ? internalChannelFileSystemInfo.SourceWebUrl
                : existing.SourceWebUrl;
            // The destination URL always takes the incoming value, even when a destination is
            // already stored.
            existing.DestinationWebUrl = O365GroupHelper.GetSafePrivateSiteUrl(internalChannelFileSystemInfo.DestinationWebUrl);
            existing.Id = internalChannelFileSystemInfo.Id;
            return _dbAccess.Save(existing);
        }

        // No stored record was found, so the caller's own object is saved after its destination
        // URL has been normalised.
        internalChannelFileSystemInfo.DestinationWebUrl = O365GroupHelper.GetSafePrivateSiteUrl(internalChannelFileSystemInfo.DestinationWebUrl);
        return _dbAccess.Save(internalChannelFileSystemInfo);
    }

    /// <summary>
    /// Opens a separate accessor for each call, so no helper instance or schema check is needed
    /// first.
    /// </summary>
    public static List<InternalChannelFileSystemInfo> GetChannelsFileSystemInfo(Configuration configuration, string userId)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        return DbAccessFactory.Create(configuration, typeof(InternalChannelFileSystemInfo), userId)
            .GetObjects<InternalChannelFileSystemInfo>()
            .OrderBy(p => p.IsSharedOrPrivate ? 1 : 0)
            .ToList();
    }
}
