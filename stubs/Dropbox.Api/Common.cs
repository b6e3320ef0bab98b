// Stand-in for the Dropbox.Api package (not served): the path root that says which namespace a member client's
// paths start in (see DropboxClient.BaseFolder).
namespace Dropbox.Api.Common;

public abstract class PathRoot
{
    public bool IsRoot => this is Root;

    public Root AsRoot => this as Root;

    public bool IsNamespaceId => this is NamespaceId;

    public NamespaceId AsNamespaceId => this as NamespaceId;

    public bool IsHome => this is Home;

    public bool IsOther => this is Other;

    /// <summary>The member's root namespace.</summary>
    public sealed class Root : PathRoot
    {
        public Root(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    /// <summary>Any namespace the member can reach.</summary>
    public sealed class NamespaceId : PathRoot
    {
        public NamespaceId(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    /// <summary>The member's home folder.</summary>
    public sealed class Home : PathRoot
    {
    }

    public sealed class Other : PathRoot
    {
    }
}
