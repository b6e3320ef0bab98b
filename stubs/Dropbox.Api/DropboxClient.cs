// Stand-in for the Dropbox.Api package (not served): the team and user clients that 030's DropboxService and
// DropboxSdkService create. The team's Dropbox is a local folder, named by the access token the connection's
// settings give (the team member file access token): members/<email>/ holds each member's files, team/<name>/ each
// team folder, and the file team-admins lists the team admins' emails, one a line. What is written there is what the
// clients read back. A token that names no folder is refused as an invalid access token.
using System.Net.Http;
using Dropbox.Api.Common;
using Dropbox.Api.Files;
using Dropbox.Api.Sharing;
using Dropbox.Api.Team;
using Dropbox.Api.Users;

namespace Dropbox.Api;

public class DropboxClientConfig
{
    public DropboxClientConfig(string userAgent)
    {
        UserAgent = userAgent;
    }

    public string UserAgent { get; }

    public HttpClient HttpClient { get; set; }

    public int MaxRetriesOnError { get; set; }
}

/// <summary>The team's client: team routes, and member clients acting as a member or as an admin for one.</summary>
public class DropboxTeamClient
{
    private readonly TeamStore _store;

    public DropboxTeamClient(string oauth2AccessToken, DropboxClientConfig config)
    {
        _store = TeamStore.Open(oauth2AccessToken);
        Team = new TeamTeamRoutes(_store);
    }

    public TeamTeamRoutes Team { get; }

    public DropboxClient AsMember(string memberId) => new(_store, _store.Member(memberId), null);

    public DropboxClient AsAdmin(string memberId) => new(_store, _store.Member(memberId), null);
}

/// <summary>A member's client; paths resolve in the member's home, or in the namespace its path root names.</summary>
public class DropboxClient
{
    internal DropboxClient(TeamStore store, TeamStore.MemberEntry member, PathRoot pathRoot)
    {
        Store = store;
        Member = member;
        PathRoot = pathRoot;
        Files = new FilesUserRoutes(this);
        Sharing = new SharingUserRoutes(this);
        Users = new UsersUserRoutes(this);
    }

    internal TeamStore Store { get; }

    internal TeamStore.MemberEntry Member { get; }

    internal PathRoot PathRoot { get; }

    public FilesUserRoutes Files { get; }

    public SharingUserRoutes Sharing { get; }

    public UsersUserRoutes Users { get; }

    public DropboxClient WithPathRoot(PathRoot pathRoot) => new(Store, Member, pathRoot);

    /// <summary>The folder that "" stands for in this client's paths.</summary>
    internal string BaseFolder
    {
        get
        {
            var ns = PathRoot?.IsRoot == true ? PathRoot.AsRoot.Value : PathRoot?.IsNamespaceId == true ? PathRoot.AsNamespaceId.Value : null;
            if (ns == null)
            {
                return Member.Home;
            }

            return Store.Namespaces().FirstOrDefault(n => n.Id == ns)?.Folder
                   ?? throw new ApiException<PathRootError>(new PathRootError(), "invalid_root: no namespace " + ns);
        }
    }
}

public class DropboxException : Exception
{
    public DropboxException(string message, Exception inner = null)
        : base(message, inner)
    {
    }
}

public class HttpException : DropboxException
{
    public HttpException(int statusCode, string message = null, Uri requestUri = null)
        : base(message ?? "HTTP " + statusCode)
    {
        StatusCode = statusCode;
        RequestUri = requestUri;
    }

    public int StatusCode { get; }

    public Uri RequestUri { get; }
}

public class AuthException : HttpException
{
    public AuthException(Auth.AuthError errorResponse)
        : base(401, "invalid_access_token")
    {
        ErrorResponse = errorResponse;
    }

    public Auth.AuthError ErrorResponse { get; }
}

public class RateLimitException : HttpException
{
    public RateLimitException(Auth.RateLimitError errorResponse)
        : base(429, "too_many_requests")
    {
        ErrorResponse = errorResponse;
    }

    public Auth.RateLimitError ErrorResponse { get; }
}

public class RetryException : HttpException
{
    public RetryException(int statusCode)
        : base(statusCode)
    {
    }
}

/// <summary>A route's own error, carried as ErrorResponse.</summary>
public class ApiException<TError> : DropboxException
{
    public ApiException(TError errorResponse, string message)
        : base(message)
    {
        ErrorResponse = errorResponse;
    }

    public TError ErrorResponse { get; }
}

/// <summary>The error of a path root that names no namespace of the team.</summary>
public class PathRootError
{
}
