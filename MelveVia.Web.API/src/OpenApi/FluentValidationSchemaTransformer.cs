/*
 * Turns FluentValidation rules into JSON Schema constraints on generated OpenAPI schemas. For each
 * schema with properties, TransformAsync resolves the IValidator<T> registered for the model type,
 * maps validated member names to JSON property names, and passes each unconditional rule component
 * to ApplyValidator. That method marks properties required, tightens numeric or length bounds, or
 * fills enum values, and the bound helpers keep the strictest limit when several rules hit one
 * property. The only shared state is the per-type name map cache held in a ConcurrentDictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Internal;
using FluentValidation.Validators;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi;

namespace MelveVia.Web.API.OpenApi
{
    public class FluentValidationSchemaTransformer : IOpenApiSchemaTransformer
    {
        /// <summary>
        /// Maps each model type to its member-name to JSON-name dictionary; filled on the first
        /// transform of that type and reused afterwards.
        /// </summary>
        private readonly ConcurrentDictionary<Type, Dictionary<string, string>> propertyNameCache = new ConcurrentDictionary<Type, Dictionary<string, string>>();
        public FluentValidationSchemaTransformer()
        {
        }
        public Task TransformAsync(OpenApiSchema schema, OpenApiSchemaTransformerContext context, CancellationToken cancellationToken)
        {
            OpenApiSchema propertySchema;
            // A schema with no properties gives member rules nothing to attach to, so it is
            // returned unchanged.
            if (schema.Properties == null || schema.Properties.Count <= 0)
            {
                return Task.CompletedTask;
            }
            Type modelType = context.JsonTypeInfo.Type;
            // Builds the closed generic IValidator<T> for the model type and asks the service
            // provider for it; a type with no registered validator is skipped.
            IValidator validator = context.ApplicationServices.GetService(typeof(IValidator<>).MakeGenericType(modelType)) as IValidator;
            if (validator == null)
            {
                return Task.CompletedTask;
            }
            IValidatorDescriptor descriptor = validator.CreateDescriptor();
            // The factory runs only on a cache miss, though under contention GetOrAdd can call it
            // more than once.
            Dictionary<string, string> propertyNames = propertyNameCache.GetOrAdd(modelType, (Type type) => { return BuildPropertyNameMap(context); });
            foreach (IValidationRule rule in descriptor.Rules)
            {
                // A conditional rule does not always apply, so publishing it as a fixed schema
                // constraint would misdescribe the model; such rules are skipped.
                if (rule.HasCondition || rule.HasAsyncCondition)
                {
                    continue;
                }
                string propertyName = rule.PropertyName;
                if (!string.IsNullOrEmpty(propertyName) && propertyNames.TryGetValue(propertyName, out var jsonPropertyName) && schema.Properties.TryGetValue(jsonPropertyName, out var propertyEntry))
                {
                    // A property may appear inline or as a reference; for a reference the resolved
                    // target schema is the one edited.
                    propertySchema = (propertyEntry as OpenApiSchema) ?? ((propertyEntry as OpenApiSchemaReference)?.Target as OpenApiSchema);
                    if (propertySchema != null)
                    {
                        // When the rule's runtime type name contains the text e.sp returns,
                        // constraints go to the property's Items schema; if Items is absent or not
                        // an inline schema, the rule applies nothing.
                        bool isCollectionRule = rule.GetType().Name.Contains(e.sp(1650958149));
                        var targetSchema = (isCollectionRule ? (propertySchema.Items as OpenApiSchema) : propertySchema);
                        if (targetSchema != null)
                        {
                            foreach (IRuleComponent component in rule.Components)
                            {
                                if (!component.HasCondition && !component.HasAsyncCondition)
                                {
                                    ApplyValidator(component.Validator, schema, jsonPropertyName, targetSchema, rule, context.Document);
                                }
                            }
                        }
                    }
                }
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// Not-empty and not-null add the property to the parent's required list, constant
        /// comparisons and between ranges tighten numeric bounds, enum validators fill enum values,
        /// and any other validator changes nothing.
        /// </summary>
        private static void ApplyValidator(IPropertyValidator validator, OpenApiSchema parentSchema, string jsonPropertyName, OpenApiSchema propertySchema, IValidationRule rule, OpenApiDocument document)
        {
            if (!(validator is INotEmptyValidator))
            {
                if (!(validator is INotNullValidator))
                {
                    // Comparisons against another member have no constant to publish and fall
                    // through to the checks below; non-numeric constants and kinds such as Equal
                    // or NotEqual leave the schema unchanged.
                    if (validator is IComparisonValidator comparisonValidator && comparisonValidator.MemberToCompare == null)
                    {
                        if (TryToDecimal(comparisonValidator.ValueToCompare, out var value))
                        {
                            switch (comparisonValidator.Comparison)
                            {
                                case Comparison.GreaterThanOrEqual:
                                    // Example: GreaterThanOrEqualTo(5) with an existing minimum of
                                    // "10" keeps "10"; with no minimum it writes "5".
                                    propertySchema.Minimum = RaiseLowerBound(propertySchema.Minimum, value);
                                    return;
                                case Comparison.GreaterThan:
                                    propertySchema.ExclusiveMinimum = RaiseLowerBound(propertySchema.ExclusiveMinimum, value);
                                    return;
                                case Comparison.LessThanOrEqual:
                                    propertySchema.Maximum = LowerUpperBound(propertySchema.Maximum, value);
                                    return;
                                case Comparison.LessThan:
                                    propertySchema.ExclusiveMaximum = LowerUpperBound(propertySchema.ExclusiveMaximum, value);
                                    return;
                            }
                        }
                        return;
                    }
                    if (validator is IBetweenValidator betweenValidator)
                    {
                        if (TryToDecimal(betweenValidator.From, out var from) && TryToDecimal(betweenValidator.To, out var to))
                        {
                            if (validator is IInclusiveBetweenValidator)
                            {
                                propertySchema.Minimum = RaiseLowerBound(propertySchema.Minimum, from);
                                propertySchema.Maximum = LowerUpperBound(propertySchema.Maximum, to);
                                return;
                            }
                            propertySchema.ExclusiveMinimum = RaiseLowerBound(propertySchema.ExclusiveMinimum, from);
                            propertySchema.ExclusiveMaximum = LowerUpperBound(propertySchema.ExclusiveMaximum, to);
                        }
                        return;
                    }
                    if (validator is IEnumValidator enumValidator)
                    {
                        ApplyEnumValues(propertySchema, enumValidator.EnumType, document);
                    }
                    return;
                }
            }
            else
            {
                // Not-empty on a string also means at least one character, so MinLength is raised
                // to 1 unless a larger value is already set.
                AddRequired(parentSchema, jsonPropertyName);
                if (rule.TypeToValidate == typeof(string))
                {
                    propertySchema.MinLength = RaiseLowerBound(propertySchema.MinLength, 1);
                }
                return;
            }
            // Reached only for not-null validators, which mark the property required but add no
            // length limit.
            AddRequired(parentSchema, jsonPropertyName);
        }
        /// <summary>
        /// Keys are the member names from each JSON property's attribute provider, values the
        /// serialized names; properties with no backing member are dropped.
        /// </summary>
        private static Dictionary<string, string> BuildPropertyNameMap(OpenApiSchemaTransformerContext context)
        {
            return context.JsonTypeInfo.Properties
                .Select(property => new ValueTuple<string, string>((property.AttributeProvider as MemberInfo)?.Name, property.Name))
                .Where(pair => pair.Item1 != null)
                .ToDictionary(pair => pair.Item1, pair => pair.Item2);
        }
        private static void AddRequired(OpenApiSchema schema, string propertyName)
        {
            if (schema.Required == null)
            {
                schema.Required = new HashSet<string>();
            }
            schema.Required.Add(propertyName);
        }
        /// <summary>
        /// Keeps the larger of the existing and new limit, so repeated rules only tighten the
        /// bound.
        /// </summary>
        private static int RaiseLowerBound(int? current, int value)
        {
            if (current.HasValue)
            {
                return Math.Max(current.Value, value);
            }
            return value;
        }
        /// <summary>
        /// Bounds are stored as invariant-culture strings. A new value replaces the current one
        /// only when none exists or it is strictly greater: current "3" with value 7 gives "7",
        /// value 2 keeps "3". An unparsable current string is kept.
        /// </summary>
        private static string RaiseLowerBound(string current, decimal value)
        {
            if (current == null || (decimal.TryParse(current, CultureInfo.InvariantCulture, out var parsed) && value > parsed))
            {
                return FormatDecimal(value);
            }
            return current;
        }
        /// <summary>
        /// Mirror of the lower-bound helper: the new value wins only when smaller, so current "100"
        /// with value 50 gives "50".
        /// </summary>
        private static string LowerUpperBound(string current, decimal value)
        {
            if (current == null || (decimal.TryParse(current, CultureInfo.InvariantCulture, out var parsed) && value < parsed))
            {
                return FormatDecimal(value);
            }
            return current;
        }
        /// <summary>
        /// Returns false with result 0 for null or for a value Convert.ToDecimal rejects, such as a
        /// non-numeric string, so callers skip that constraint instead of throwing.
        /// </summary>
        private static bool TryToDecimal(object value, out decimal result)
        {
            result = 0m;
            if (value == null)
            {
                return false;
            }
            try
            {
                result = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                return true;
            }
            catch
            {
                return false;
            }
        }
        private static string FormatDecimal(decimal value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
        private static void ApplyEnumValues(OpenApiSchema schema, Type type, OpenApiDocument document)
        {
            OpenApiSchema target = schema;
            Type enumType = Nullable.GetUnderlyingType(type) ?? type;
            if (!enumType.IsEnum)
            {
                return;
            }
            IOpenApiSchema existing = null;
            // When the document already has a component schema named after the enum type, values
            // go there rather than onto the property schema.
            if (document.Components?.Schemas?.TryGetValue(enumType.Name, out existing) ?? false)
            {
                if (existing is OpenApiSchema componentSchema)
                {
                    target = componentSchema;
                }
            }
            // Values that are already listed are left alone, so a second enum rule for the same
            // type never appends duplicates.
            if (target.Enum != null && target.Enum.Count > 0)
            {
                return;
            }
            if (target.Enum == null)
            {
                target.Enum = new List<JsonNode>();
            }
            foreach (object enumValue in Enum.GetValues(enumType))
            {
                // Each value is written as its integer via Convert.ToInt32, not as its member
                // name.
                target.Enum.Add(JsonValue.Create(Convert.ToInt32(enumValue)));
            }
        }
    }
}
