namespace MelveVia.Web.API.Attributes;

/// <summary>
/// Allowed on properties and parameters. Default usage rules allow one instance per target.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
public class AuthorizationMapAttribute :  Attribute
{
    public AuthorizationMapAttribute(ParameterMap map)
    {
        ParameterMap = map;
    }

    /// <summary>
    /// Specifies the parameter map used for authorization in a web API endpoint. 
    /// The ParameterMap determines how this property's value is used to authorize 
    /// or customize an API request.
    /// </summary>
    public ParameterMap ParameterMap { get; private set; }
}
