using System.Collections.Concurrent;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using ObbeNo.Common.User;

namespace ObbeNo.Common.SignalR;

/// <summary>
/// The portal's SignalR hub: the browsers' connections, each with the user it was opened for, so
/// that a notification reaches the connections of the users it is meant for.
/// </summary>
[Authorize]
public class MainHub : Hub
{
    private readonly IUserInfoProvider _userInfoProvider;

    public MainHub(IUserInfoProvider userInfoProvider)
    {
        _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
    }

    /// <summary>
    /// The open connections of every hub instance.
    /// </summary>
    public static ConnectionRegistry Connections { get; } = new();

    public override Task OnConnectedAsync()
    {
        Connections.Add(Context.ConnectionId, _userInfoProvider.CurrentUser);
        return base.OnConnectedAsync();
    }

    public override Task OnDisconnectedAsync(Exception exception)
    {
        Connections.Remove(Context.ConnectionId);
        return base.OnDisconnectedAsync(exception);
    }

    /// <summary>
    /// Connection ids and their users.
    /// </summary>
    public class ConnectionRegistry
    {
        private readonly ConcurrentDictionary<string, UserInfo> _connections = new();

        public void Add(string connectionId, UserInfo userInfo) => _connections[connectionId] = userInfo;

        public void Remove(string connectionId) => _connections.TryRemove(connectionId, out _);

        public IReadOnlyList<string> FilterConnections(Func<UserInfo, bool> predicate)
        {
            return _connections.Where(c => predicate(c.Value)).Select(c => c.Key).ToList();
        }
    }
}
