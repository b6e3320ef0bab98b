// Stand-in for the GroupWise administration COM interop (Interop.AdminTypeLibrary, not served): the types and
// members that 013's GroupWiseService and group exporter call. The GroupWise system it administers can't run here,
// so this is a plain stand-in: the admin object API is declared as the callers use it, and creating the system
// object (the start of every admin session) fails as on a machine without the GroupWise administration client.

namespace Interop.AdminTypeLibrary;

public partial class SystemClass : System
{
    public void Connect(string domainPath) => throw GroupWiseAdmin.NotAvailable();

    public void ConnectByDN(string dn, string tree) => throw GroupWiseAdmin.NotAvailable();

    public DistributionLists DistributionLists => throw GroupWiseAdmin.NotAvailable();

    public Resources Resources => throw GroupWiseAdmin.NotAvailable();

    public dynamic Users => throw GroupWiseAdmin.NotAvailable();
}

public partial interface System
{
    void Connect(string domainPath);

    void ConnectByDN(string dn, string tree);

    DistributionLists DistributionLists { get; }

    Resources Resources { get; }

    dynamic Users { get; }
}

public partial interface DistributionLists : global::System.Collections.IEnumerable
{
    DistributionList Item(string id);
}

public partial interface DistributionList
{
    dynamic Description { get; }

    DLMembers Membership { get; }

    string Name { get; }
}

public partial interface DLMembers : global::System.Collections.IEnumerable
{

}

public partial interface DLMember
{
    dynamic Member { get; }

    dynamic MemberType { get; }
}

public partial interface Users : global::System.Collections.IEnumerable
{

}

public partial interface User
{
    dynamic Domain { get; }

    bool External { get; }

    string GivenName { get; }

    string MailboxID { get; }

    string Name { get; }

    dynamic PostOffice { get; }

    string Surname { get; }
}

public partial interface User3
{
    dynamic AccountID { get; }

    dynamic AddressFormat { get; }

    string GivenName { get; }

    dynamic InternetDomainName { get; }

    dynamic Name { get; }

    dynamic PostOffice { get; }

    dynamic Surname { get; }
}

public partial interface Resources : global::System.Collections.IEnumerable
{

}

public partial interface Resource
{
    dynamic Domain { get; }

    string Name { get; }

    dynamic PostOffice { get; }
}

public enum ObjTypeConstants
{
    OBJ_TYPE_DL,
    OBJ_TYPE_EXT_ENTITY
}

public enum AddressFormatConstants
{
    FirstInitialLastName,
    FirstNameLastName,
    FullName,
    LastName,
    LastNameFirstName,
    UserID,
    UserIdWithPOName,
    Username
}
