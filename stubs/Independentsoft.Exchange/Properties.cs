// Stand-in for the property model of Independentsoft.Exchange (an Exchange Web Services client),
// which no registry serves: property paths (fields and extended MAPI properties), the values set
// on them, and the paths that this product's code names. Written from the calls the code makes.
using System.Globalization;
using System.Text;

namespace Independentsoft.Exchange
{
    /// <summary>
    /// Names one property of an item or folder. A path that names a field carries the field's name;
    /// an extended path names a MAPI property.
    /// </summary>
    public class PropertyPath
    {
        public PropertyPath()
        {
        }

        internal PropertyPath(string field)
        {
            Field = field;
        }

        /// <summary>The item or folder property this path reads and writes, when it names a field.</summary>
        public string Field { get; set; }

        internal virtual string Key => "field:" + Field;

        public override bool Equals(object obj) => obj is PropertyPath other && other.GetType() == GetType() && other.Key == Key;

        public override int GetHashCode() => Key?.GetHashCode() ?? 0;

        public override string ToString() => Key;
    }

    public class ExtendedPropertyPath : PropertyPath
    {
        public MapiPropertyType Type { get; set; }

        internal virtual string UriXml => string.Empty;
    }

    public class PropertyTag : ExtendedPropertyPath
    {
        public PropertyTag()
        {
        }

        /// <summary>
        /// A value above 0xFFFF is a full tag: the property number in the high word and the MAPI type code in
        /// the low word.
        /// </summary>
        public PropertyTag(int tag)
        {
            if (tag > 0xFFFF)
            {
                Tag = (int)((uint)tag >> 16);
                Type = TypeFromCode(tag & 0xFFFF);
            }
            else
            {
                Tag = tag;
            }
        }

        public PropertyTag(int tag, MapiPropertyType type)
        {
            Tag = tag;
            Type = type;
        }

        public int Tag { get; set; }

        internal override string Key => "tag:" + Tag;

        internal override string UriXml => string.Format(CultureInfo.InvariantCulture, "<t:ExtendedFieldURI PropertyTag=\"0x{0:X}\" PropertyType=\"{1}\" />", Tag, Type);

        private static MapiPropertyType TypeFromCode(int code)
        {
            switch (code)
            {
                case 0x0003: return MapiPropertyType.Integer;
                case 0x0014: return MapiPropertyType.Long;
                case 0x000B: return MapiPropertyType.Boolean;
                case 0x0040: return MapiPropertyType.SystemTime;
                case 0x0102: return MapiPropertyType.Binary;
                case 0x1102: return MapiPropertyType.BinaryArray;
                case 0x101E:
                case 0x101F: return MapiPropertyType.StringArray;
                default: return MapiPropertyType.String;
            }
        }
    }

    public class PropertyId : ExtendedPropertyPath
    {
        public PropertyId()
        {
        }

        public PropertyId(int id, StandardPropertySet set, MapiPropertyType type)
        {
            Id = id;
            Set = set;
            Type = type;
        }

        public int Id { get; set; }

        public StandardPropertySet Set { get; set; }

        internal override string Key => "id:" + Set + ":" + Id;

        internal override string UriXml => string.Format(CultureInfo.InvariantCulture, "<t:ExtendedFieldURI DistinguishedPropertySetId=\"{0}\" PropertyId=\"{1}\" PropertyType=\"{2}\" />", Set, Id, Type);
    }

    public class PropertyName : ExtendedPropertyPath
    {
        public PropertyName()
        {
        }

        public PropertyName(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public StandardPropertySet Set { get; set; }

        internal override string Key => "name:" + Set + ":" + Name;

        internal override string UriXml => string.Format(CultureInfo.InvariantCulture, "<t:ExtendedFieldURI DistinguishedPropertySetId=\"{0}\" PropertyName=\"{1}\" PropertyType=\"{2}\" />", Set, Escape(Name), Type);

        internal static string Escape(string text) => System.Security.SecurityElement.Escape(text ?? string.Empty);
    }

    public class CustomPropertyId : ExtendedPropertyPath
    {
        public int Id { get; set; }

        /// <summary>The property set's GUID, as text.</summary>
        public string Set { get; set; }

        internal override string Key => "id:" + (Set ?? string.Empty).ToLowerInvariant() + ":" + Id;

        internal override string UriXml => string.Format(CultureInfo.InvariantCulture, "<t:ExtendedFieldURI PropertySetId=\"{0}\" PropertyId=\"{1}\" PropertyType=\"{2}\" />", Set, Id, Type);
    }

    public class CustomPropertyName : ExtendedPropertyPath
    {
        public CustomPropertyName()
        {
        }

        public CustomPropertyName(string name, string set)
        {
            Name = name;
            Set = set;
        }

        public string Name { get; set; }

        /// <summary>The property set's GUID, as text.</summary>
        public string Set { get; set; }

        internal override string Key => "name:" + (Set ?? string.Empty).ToLowerInvariant() + ":" + Name;

        internal override string UriXml => string.Format(CultureInfo.InvariantCulture, "<t:ExtendedFieldURI PropertySetId=\"{0}\" PropertyName=\"{1}\" PropertyType=\"{2}\" />", Set, PropertyName.Escape(Name), Type);
    }

    /// <summary>
    /// A value to set on a property path (see ItemChange and FolderChange). Value gives it as text.
    /// </summary>
    public class Property
    {
        public Property()
        {
        }

        public Property(PropertyPath propertyPath, object value)
        {
            PropertyPath = propertyPath;
            RawValue = value;
        }

        public PropertyPath PropertyPath { get; set; }

        /// <summary>The value as given: a string, number, date, enum, list or object.</summary>
        public object RawValue { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string Value
        {
            get => Format(RawValue);
            set => RawValue = value;
        }

        internal static string Format(object value)
        {
            switch (value)
            {
                case null: return null;
                case string s: return s;
                case DateTime d: return d.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
                case byte[] b: return Convert.ToBase64String(b);
                case bool b: return b ? "true" : "false";
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }
    }

    /// <summary>An extended MAPI property and its value (a single value or, for array types, Values).</summary>
    public class ExtendedProperty : Property
    {
        public ExtendedProperty()
        {
        }

        public ExtendedProperty(ExtendedPropertyPath propertyPath) : base(propertyPath, null)
        {
        }

        public ExtendedProperty(ExtendedPropertyPath propertyPath, string value) : base(propertyPath, value)
        {
        }

        public ExtendedProperty(ExtendedPropertyPath propertyPath, long value) : base(propertyPath, value)
        {
        }

        public ExtendedProperty(ExtendedPropertyPath propertyPath, DateTime value) : base(propertyPath, value)
        {
        }

        public ExtendedProperty(ExtendedPropertyPath propertyPath, IList<string> values) : base(propertyPath, null)
        {
            Values = new List<string>(values);
        }

        public IList<string> Values { get; set; } = new List<string>();

        /// <summary>The property as the element a web-services request carries.</summary>
        public override string ToString()
        {
            var path = PropertyPath as ExtendedPropertyPath;
            var sb = new StringBuilder("<t:ExtendedProperty>");
            sb.Append(path?.UriXml ?? string.Empty);
            if (RawValue == null && Values.Count > 0)
            {
                sb.Append("<t:Values>");
                foreach (var value in Values)
                {
                    sb.Append("<t:Value>").Append(PropertyName.Escape(value)).Append("</t:Value>");
                }
                sb.Append("</t:Values>");
            }
            else
            {
                sb.Append("<t:Value>").Append(PropertyName.Escape(Value)).Append("</t:Value>");
            }
            return sb.Append("</t:ExtendedProperty>").ToString();
        }
    }

    /// <summary>The extended properties of an item, found by their path.</summary>
    public class ExtendedPropertyList : List<ExtendedProperty>
    {
        public ExtendedProperty this[ExtendedPropertyPath path] => path == null ? null : this.FirstOrDefault(p => path.Equals(p.PropertyPath));
    }

    public static class ItemPropertyPath
    {
        public static readonly PropertyPath ItemId = new PropertyPath("ItemId");
        public static readonly PropertyPath ItemClass = new PropertyPath("ItemClass");
        public static readonly PropertyPath Subject = new PropertyPath("Subject");
        public static readonly PropertyPath DisplayName = new PropertyPath("DisplayName");
        public static readonly PropertyPath CreatedTime = new PropertyPath("CreatedTime");
        public static readonly PropertyPath HasAttachments = new PropertyPath("HasAttachments");
        public static readonly PropertyPath Size = new PropertyPath("Size");
        public static readonly PropertyPath Sensitivity = new PropertyPath("Sensitivity");
    }

    public static class MessagePropertyPath
    {
        public static readonly PropertyPath SentTime = new PropertyPath("SentTime");
        public static readonly PropertyPath ReceivedTime = new PropertyPath("ReceivedTime");
        public static readonly PropertyPath From = new PropertyPath("From");
        public static readonly PropertyPath ToRecipients = new PropertyPath("ToRecipients");
        public static readonly PropertyPath CcRecipients = new PropertyPath("CcRecipients");
        public static readonly PropertyPath BccRecipients = new PropertyPath("BccRecipients");
        public static readonly PropertyPath InternetMessageId = new PropertyPath("InternetMessageId");
        public static readonly PropertyPath InReplyTo = new PropertyPath("InReplyTo");
        public static readonly PropertyPath IsDraft = new PropertyPath("IsDraft");
        public static readonly PropertyPath FlagStatus = new PropertyPath("FlagStatus");
        public static readonly PropertyPath StartDate = new PropertyPath("StartDate");
        public static readonly PropertyPath DueDate = new PropertyPath("DueDate");
        public static readonly PropertyTag MessageFlags = new PropertyTag(0x0E07, MapiPropertyType.Integer) { Field = "MessageFlags" };

        /// <summary>The paths a message's fields are read through.</summary>
        public static readonly IList<PropertyPath> CmtPropertyPaths = new List<PropertyPath>
        {
            ItemPropertyPath.ItemId, ItemPropertyPath.ItemClass, ItemPropertyPath.Subject, SentTime, ReceivedTime, From,
            ToRecipients, CcRecipients, BccRecipients, InternetMessageId, InReplyTo, IsDraft
        };
    }

    public static class AppointmentPropertyPath
    {
        public static readonly PropertyPath StartTime = new PropertyPath("StartTime");
        public static readonly PropertyPath EndTime = new PropertyPath("EndTime");
        public static readonly PropertyPath InstanceType = new PropertyPath("InstanceType");
        public static readonly PropertyPath IsRecurring = new PropertyPath("IsRecurring");
        public static readonly PropertyPath IsMeeting = new PropertyPath("IsMeeting");
        public static readonly IList<PropertyPath> AllPropertyPaths = new List<PropertyPath> { ItemPropertyPath.ItemId, ItemPropertyPath.ItemClass, ItemPropertyPath.Subject, StartTime, EndTime, InstanceType, IsRecurring, IsMeeting };
    }

    public static class ContactPropertyPath
    {
        public static readonly IList<PropertyPath> AllPropertyPaths = new List<PropertyPath> { ItemPropertyPath.ItemId, ItemPropertyPath.ItemClass, ItemPropertyPath.DisplayName };
    }

    public static class TaskPropertyPath
    {
        public static readonly IList<PropertyPath> AllPropertyPaths = new List<PropertyPath> { ItemPropertyPath.ItemId, ItemPropertyPath.ItemClass, ItemPropertyPath.Subject };
    }

    public static class FolderPropertyPath
    {
        public static readonly PropertyPath FolderId = new PropertyPath("FolderId");
        public static readonly PropertyPath DisplayName = new PropertyPath("DisplayName");
        public static readonly PropertyPath PermissionSet = new PropertyPath("PermissionSet");
        public static readonly IList<PropertyPath> AllPropertyPaths = new List<PropertyPath> { FolderId, DisplayName, PermissionSet };
    }

    /// <summary>MAPI property tags; each one that a field holds says which field.</summary>
    public static class MapiPropertyTag
    {
        public static readonly PropertyTag PR_MESSAGE_CLASS = new PropertyTag(0x001A, MapiPropertyType.String) { Field = "ItemClass" };
        public static readonly PropertyTag PR_INTERNET_MESSAGE_ID = new PropertyTag(0x1035, MapiPropertyType.String) { Field = "InternetMessageId" };
        public static readonly PropertyTag PR_MESSAGE_DELIVERY_TIME = new PropertyTag(0x0E06, MapiPropertyType.SystemTime) { Field = "ReceivedTime" };
        public static readonly PropertyTag PR_CLIENT_SUBMIT_TIME = new PropertyTag(0x0039, MapiPropertyType.SystemTime) { Field = "SentTime" };
        public static readonly PropertyTag PR_MESSAGE_FLAGS = new PropertyTag(0x0E07, MapiPropertyType.Integer) { Field = "MessageFlags" };
        public static readonly PropertyTag PR_FLAG_STATUS = new PropertyTag(0x1090, MapiPropertyType.Integer) { Field = "FlagStatus" };
        public static readonly PropertyTag PR_FLAG_COMPLETE = new PropertyTag(0x1091, MapiPropertyType.SystemTime) { Field = "FlagCompleteTime" };
    }
}
