/*
 * Subclasses InternalBinaryValue without adding members, giving the same record shape its own
 * type.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    public class InternalBinaryFileData : InternalBinaryValue
    {
        public InternalBinaryFileData() { }
    }
}
