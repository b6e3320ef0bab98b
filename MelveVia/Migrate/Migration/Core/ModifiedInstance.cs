/*
 * Records one modification's kind, whose enum values start at 1, with original and modified
 * date-times.
 */
namespace MelveVia.Migrate.Migration.Core;

public class ModifiedInstance
{
    public enum ModifiedInstanceType
    {
        UniversalExchange=1,
        Exchange,
        LegacyExchange
    }

    public ModifiedInstanceType ModificationType { get; set; }
    public DateTime OriginalDateTime { get; set; }
    public DateTime ModifiedDateTime { get; set; }
}
