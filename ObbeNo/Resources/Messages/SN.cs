namespace ObbeNo.Resources.Messages;

/// <summary>
/// Keys of the notification messages. The resources that hold their texts are not in the
/// repository: each member gives its own name.
/// </summary>
public static class SN
{
    public const string NameAlreadyExists = nameof(NameAlreadyExists);
}
