// Stand-in for the Dropbox.Api package (not served): the current account of a member client.
namespace Dropbox.Api.Users;

public class UsersUserRoutes
{
    private readonly DropboxClient _client;

    internal UsersUserRoutes(DropboxClient client)
    {
        _client = client;
    }

    public Task<FullAccount> GetCurrentAccountAsync()
    {
        var member = _client.Member;
        // Built from the client's member with no request sent. The real call fetches the account,
        // whose names come from its profile rather than from the email.
        return Task.FromResult(new FullAccount(member.AccountId, member.Email, new Name(member.Email), member.HomeNamespaceId));
    }
}

public class Name
{
    public Name(string email)
    {
        var local = email.Split('@')[0];
        var parts = local.Split('.', 2);
        GivenName = parts[0];
        Surname = parts.Length > 1 ? parts[1] : string.Empty;
        DisplayName = (GivenName + " " + Surname).Trim();
    }

    public string GivenName { get; }

    public string Surname { get; }

    public string DisplayName { get; }
}

public class FullAccount
{
    public FullAccount(string accountId, string email, Name name, string rootNamespaceId)
    {
        AccountId = accountId;
        Email = email;
        Name = name;
        RootNamespaceId = rootNamespaceId;
    }

    public string AccountId { get; }

    public string Email { get; }

    public Name Name { get; }

    public string RootNamespaceId { get; }
}
