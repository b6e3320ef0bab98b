/*
 * Converts enum values to and from strings through their DescriptionAttribute text, and falls back
 * to the member name when a member has no description.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace MelveVia.Migrate.Common
{
    public class CommonEnumConverter : EnumConverter
    {
        private readonly Type _enumType;

        public CommonEnumConverter(Type type) : base(type)
        {
            _enumType = type;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return (destinationType == typeof(string));
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
        {
            // Finds the member's field by name and reads its description: a member Fast marked
            // [Description("High speed")] converts to 'High speed', and one with no description
            // converts to its name.
            DescriptionAttribute da = (DescriptionAttribute)_enumType.GetField(
                Enum.GetName(_enumType, value)).GetCustomAttribute(typeof(DescriptionAttribute));
            return da == null ? value.ToString() : da.Description;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return (sourceType == typeof(string));
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            foreach (FieldInfo fi in _enumType.GetFields())
            {
                DescriptionAttribute dna = (DescriptionAttribute)fi.GetCustomAttribute(typeof(DescriptionAttribute));

                // A string equal to some member's description, including its case, selects that
                // member; otherwise the text is parsed as a member name.
                if ((dna != null) && (!String.IsNullOrEmpty(dna.Description)) && (dna.Description.Equals(value)))
                    return Enum.Parse(_enumType, fi.Name);
            }

            return Enum.Parse(_enumType, (string)value); 
        }
    }
}
