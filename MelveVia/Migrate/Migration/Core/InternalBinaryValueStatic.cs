/*
 * An InternalBinaryValue under its own type name, with no added members.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class InternalBinaryValueStatic : InternalBinaryValue
    {
        public InternalBinaryValueStatic() { }
    }
}
