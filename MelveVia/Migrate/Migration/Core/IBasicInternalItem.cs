namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// A mailbox setting kept as one value with optional extra information (signature, filter,
    /// forwarding, delegate, nickname, rule...).
    /// </summary>
    public interface IBasicInternalItem
    {
        string Value { get; set; }

        string ExtraInfo { get; set; }
    }
}
