namespace MelveVia.Web.API.Attributes;

/// <summary>
/// There is no AttributeUsage, so any target is allowed. Each constructor sets only one property;
/// the other stays null unless it is given as a named argument.
/// </summary>
public class DomainSettingsMapAttribute : Attribute
{
    public DomainSettingsMapAttribute(string domainPropertyName)
    {
        DomainPropertyName = domainPropertyName;
    }

    public DomainSettingsMapAttribute(Type domainModelType)
    {
        DomainModelType = domainModelType;
    }

    /// <summary>
    /// Gets or sets the property name of the domain model that corresponds 
    /// to this property in the request model.
    /// </summary>
    public string? DomainPropertyName { get; set; }

    /// <summary>
    /// Gets or sets the type of the domain model that this property in the request model maps to.
    /// </summary>
    public Type? DomainModelType { get; set; }
}
