using System;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Says how a property that is stored as an object is written to its column: as JSON or as binary.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SerializeAsAttribute : Attribute
    {
        public SerializeAsAttribute(SerializeAsType serializeAs)
        {
            SerializeAs = serializeAs;
        }

        public SerializeAsType SerializeAs { get; set; }
    }
}
