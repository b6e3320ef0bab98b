namespace ObbeNo.Localization;

/// <summary>
/// Texts of the exporters' error messages.
/// The resources that hold their texts are not in the repository: each member gives its own name.
/// </summary>
public static class Errors
{
    public static string ExtractAddressParts => nameof(ExtractAddressParts);
    public static string GroupToGroupMigration => nameof(GroupToGroupMigration);
    public static string GroupToMailbox => nameof(GroupToMailbox);
    public static string VirtualManagedItems => nameof(VirtualManagedItems);
}
