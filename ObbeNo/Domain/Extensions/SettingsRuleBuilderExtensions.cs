using System.ComponentModel.DataAnnotations;
using System.Reflection;
using FluentValidation;

namespace ObbeNo.Domain.Extensions;

/// <summary>
/// Validation rules whose limits are read from the data annotations of the validated type's
/// property, so that a setting's pattern and range are written once, on the setting.
/// </summary>
public static class SettingsRuleBuilderExtensions
{
    /// <summary>
    /// The value must match the RegularExpressionAttribute pattern of the property; a property
    /// without one accepts any value.
    /// </summary>
    public static IRuleBuilderOptions<T, string?> MatchesRegularExpressionFromAttribute<T>(this IRuleBuilder<T, string?> ruleBuilder, string propertyName)
    {
        var pattern = GetAttribute<T, RegularExpressionAttribute>(propertyName)?.Pattern;
        return pattern == null
            ? ruleBuilder.Must(_ => true)
            : ruleBuilder.Matches(pattern);
    }

    /// <summary>
    /// The value must lie within the RangeAttribute bounds of the property, both included; a
    /// property without one accepts any value.
    /// </summary>
    public static IRuleBuilderOptions<T, TProperty> InclusiveBetweenRangeFromAttribute<T, TProperty>(this IRuleBuilder<T, TProperty> ruleBuilder, string propertyName)
    {
        var range = GetAttribute<T, RangeAttribute>(propertyName);
        if (range == null)
        {
            return ruleBuilder.Must(_ => true);
        }

        var minimum = Convert.ToDecimal(range.Minimum, System.Globalization.CultureInfo.InvariantCulture);
        var maximum = Convert.ToDecimal(range.Maximum, System.Globalization.CultureInfo.InvariantCulture);
        return ruleBuilder
            .Must(value => value == null || (Convert.ToDecimal(value, System.Globalization.CultureInfo.InvariantCulture) is var number && number >= minimum && number <= maximum))
            .WithMessage($"'{{PropertyName}}' must be between {range.Minimum} and {range.Maximum}.");
    }

    private static TAttribute? GetAttribute<T, TAttribute>(string propertyName) where TAttribute : Attribute
    {
        return typeof(T).GetProperty(propertyName)?.GetCustomAttribute<TAttribute>();
    }
}
