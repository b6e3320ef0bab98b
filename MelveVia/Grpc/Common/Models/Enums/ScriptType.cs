namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// EmbeddedResource is 0, so it is the default source.
    /// </summary>
    public enum ScriptType
    {
        EmbeddedResource,
        Script,

        // Other spellings that callers use for the values above.
        Embedded = EmbeddedResource,
        Inline = Script,
    }
}
