/*
 * A marker attribute with no members, so only its presence carries meaning.
 */
using System;

namespace MelveVia.Migrate.Migration.Core
{
    public class PersistedFileAttribute : Attribute
    {
        public PersistedFileAttribute() : base()
        {
        }
    }
}
