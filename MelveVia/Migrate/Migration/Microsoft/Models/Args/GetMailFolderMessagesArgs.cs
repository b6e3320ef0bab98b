/*
 * Bundles an unchangeable request for the messages of one mail folder. It holds whose mailbox it
 * is, which folder, the filter and selected fields, optional ordering and expansion, a
 * cancellation token, and the callback to run for each message. Every field is readonly and only
 * the constructor assigns them, so the request cannot change after it is built. The callback
 * receives the message together with the same statistics object and folder stored here.
 */
using System.Threading;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Models.Email;

namespace MelveVia.Migrate.Migration.Microsoft.Models.Args;

public class GetMailFolderMessagesArgs
{
    /// <summary>
    /// The user ID whose mailbox contains the message.
    /// </summary>
    private readonly string _userId;

    /// <summary>
    /// Stored next to Folder; the constructor does not check that this id matches Folder.Id.
    /// </summary>
    private readonly string _folderId;

    /// <summary>
    /// The action to execute when a message is found.
    /// </summary>
    private readonly System.Action<MsGraphMessage, IUserStatistics, MsGraphMailFolder> _onMessageReceived;

    private readonly IUserStatistics _userStatistics;
    private readonly string _filter;
    private readonly MsGraphMailFolder _folder;
    private readonly string[] _select;
    private readonly CancellationToken _cancellationToken;
    private readonly string[] _orderBy;
    private readonly string[] _expandQuery;
    public string UserId => _userId;

    public string FolderId => _folderId;

    public System.Action<MsGraphMessage, IUserStatistics, MsGraphMailFolder> OnMessageReceived => _onMessageReceived;

    public IUserStatistics UserStatistics => _userStatistics;

    public string Filter => _filter;

    public MsGraphMailFolder Folder => _folder;

    public string[] Select => _select;

    public CancellationToken CancellationToken => _cancellationToken;

    public string[] OrderBy => _orderBy;

    public string[] ExpandQuery => _expandQuery;

    public GetMailFolderMessagesArgs(
        string userId,
        string folderId,
        System.Action<MsGraphMessage, IUserStatistics, MsGraphMailFolder> onMessageReceived,
        IUserStatistics userStatistics,
        string filter,
        MsGraphMailFolder folder,
        string[] select,
        CancellationToken cancellationToken = default,
        string[] orderBy = null,
        string[] expandQuery = null)
    {
        // Every required input is checked before any field is assigned, so a failed check throws
        // from the constructor and no request object is produced. Select and filter both go
        // through the emptiness check. orderBy and expandQuery are not checked and stay null when
        // omitted, and an omitted token is default(CancellationToken), which never signals
        // cancellation.
        ThrowIf.Argument.IsEmpty(userId);
        ThrowIf.Argument.IsEmpty(folderId);
        ThrowIf.Argument.IsNull(onMessageReceived);
        ThrowIf.Argument.IsNull(userStatistics);
        ThrowIf.Argument.IsNull(folder);
        ThrowIf.Argument.IsEmpty(select);
        ThrowIf.Argument.IsEmpty(filter);
        
        _userId = userId;
        _folderId = folderId;
        _onMessageReceived = onMessageReceived;
        _userStatistics = userStatistics;
        _filter = filter;
        _folder = folder;
        _select = select;
        _cancellationToken = cancellationToken;
        _orderBy = orderBy;
        _expandQuery = expandQuery;
    }
}
