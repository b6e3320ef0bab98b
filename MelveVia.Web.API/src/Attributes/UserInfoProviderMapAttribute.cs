/*
 * Tags a property or parameter with a UserInfoProviderParameterType, given in the constructor; its
 * public setter lets the value change afterwards.
 */
namespace MelveVia.Web.API.Attributes;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
public class UserInfoProviderMapAttribute :  Attribute
{
    public UserInfoProviderMapAttribute(UserInfoProviderParameterType parameterType)
    {
        ParameterType = parameterType;
    }

    public UserInfoProviderParameterType ParameterType { get; set; }
}
