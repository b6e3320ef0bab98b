namespace ObbeNo.Localization;

/// <summary>
/// Keys of the Teams texts. The resources that hold their texts are not in the repository: each
/// member gives its own name.
/// </summary>
public static class Teams
{
    public static string Teams_Conversation => nameof(Teams_Conversation);
    public static string Teams_From => nameof(Teams_From);
    public static string Teams_Private_Chat => nameof(Teams_Private_Chat);
    public static string Teams_Private_Chat_Created_On => nameof(Teams_Private_Chat_Created_On);
    public static string Teams_RE => nameof(Teams_RE);
}
