namespace ObbeNo.Common.User;

/// <summary>
/// The portal roles, most privileged first: a role's users may see those of the same or a less
/// privileged role. Each role is an Identity role of the same name.
/// </summary>
public enum UserRole
{
    SuperAdmin,
    SystemAdmin,
    Admin,
    OpsLead,
    Customer,
    User
}
