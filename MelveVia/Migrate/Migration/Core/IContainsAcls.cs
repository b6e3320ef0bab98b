using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// An item that carries sharing permissions (ACL entries).
    /// </summary>
    public interface IContainsAcls
    {
        List<AclItem> AclList { get; set; }
    }
}
