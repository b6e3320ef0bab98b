/*
 * Body content kind: plain text or HTML.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public enum MimeContentType
    {
        Text,
        Html
    }
}
