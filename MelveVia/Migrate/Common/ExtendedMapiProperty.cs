using System;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// An extended MAPI property read from a source item, with its value, carried on the internal
    /// mail message to the destination.
    /// </summary>
    [Serializable]
    public class ExtendedMapiProperty
    {
        public ExtendedMapiPropertyName PropertyName { get; set; }

        public object Value { get; set; }
    }
}
