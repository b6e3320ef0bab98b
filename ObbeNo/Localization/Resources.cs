namespace ObbeNo.Localization;

/// <summary>
/// Keys of the general messages. The resources that hold their texts are not in the repository:
/// each member gives its own name.
/// </summary>
public static class Resources
{
    public static string Exception_Argument_Null___ => nameof(Exception_Argument_Null___);
    public static string FolderWithoutName => nameof(FolderWithoutName);
}
