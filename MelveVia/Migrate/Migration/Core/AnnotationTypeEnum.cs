namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The kind of a chat message annotation, spelled as the chat service sends it (the exporter
    /// parses the service's text into this enum, so every kind it sends has a member).
    /// </summary>
    public enum AnnotationTypeEnum
    {
        ANNOTATION_TYPE_UNSPECIFIED,
        USER_MENTION,
        SLASH_COMMAND,
        RICH_LINK,
        CUSTOM_EMOJI,
    }
}
