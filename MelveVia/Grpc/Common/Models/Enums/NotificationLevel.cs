namespace MelveVia.Grpc.Common.Models.Enums;

/// <summary>
/// The values widen in reach from User to Customer to System.
/// </summary>
public enum NotificationLevel
{
    System = 0,
    Customer = 1,
    User = 2,

    // Other spellings that callers use for the values above.
    Global = System,
    Organization = Customer,
    Personal = User,
}
