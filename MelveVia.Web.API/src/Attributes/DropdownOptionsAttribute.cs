/*
 * Tags a property with the kind of dropdown options it uses; the kind is set only by the
 * constructor.
 */
using MelveVia.Web.API.Common;

namespace MelveVia.Web.API.Attributes;

[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
public class DropdownOptionsAttribute :  Attribute
{
    public DropdownOptionsAttribute(DropdownOptionsType dropdownOptionsType)
    {
        DropdownOptionsType = dropdownOptionsType;
    }

    public DropdownOptionsType DropdownOptionsType { get; private set; }
}
