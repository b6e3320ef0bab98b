using System;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Names an extended MAPI property to migrate: its property set GUID, its name and its MAPI
    /// type name (parsed as a MapiPropertyType by the Exchange side).
    /// </summary>
    [Serializable]
    public class ExtendedMapiPropertyName
    {
        public string Guid { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }
    }
}
