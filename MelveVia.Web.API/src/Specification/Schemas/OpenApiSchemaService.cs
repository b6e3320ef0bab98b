namespace MelveVia.Web.API.Specification.Schemas;

using System.Reflection;
using MelveVia.Migrate.Common.Extensions.CorrectionExtensions;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi;

/// <summary>
/// A service that implements <see cref="IOpenApiSchemaTransformer"/>.
/// Updates <see cref="OpenApiSchema"/> instances with metadata based
/// on the provided source-generated <see cref="OpenApiSchema"/>.
///
/// Schemas are generated based on the definition provided in the
/// source generator for OpenAPI schemas based on types used in
/// APIs spotted by the generator.
/// </summary>
[System.CodeDom.Compiler.GeneratedCode("Microsoft.AspNetCore.OpenApi.SourceGenerators, Version=10.0.10.0, Culture=neutral, PublicKeyToken=adb9793829ddae60", "10.0.10.0")]
internal sealed class OpenApiSchemaService : IOpenApiSchemaTransformer
{
    /// <summary>
    /// Transforms the specified schema by applying metadata such as description and example values.
    /// </summary>
    /// <param name="schema">The OpenAPI schema to transform.</param>
    /// <param name="context">The context containing additional information about the schema transformation.</param>
    /// <param name="cancellationToken">A cancellation token that can be used to cancel the operation.</param>
    /// <returns>A task that represents the asynchronous transformation operation.</returns>
    public Task TransformAsync(OpenApiSchema schema, OpenApiSchemaTransformerContext context, CancellationToken cancellationToken)
    {
        // [0] Get class documentation from schema metadata based on type
        if (SchemaMetadataLookup.GetMetadata().TryGetValue(context.JsonTypeInfo.Type.LookupKey(), out var schemaInfo))
        {
            // Set schema description to class summary from documentation
            schema.Description = schemaInfo.GetSummary();

            var example = schemaInfo?.Examples?.FirstOrDefault();
            if (example is not null)
            {
                // Set schema example from documentation
                schema.Example = JsonSerializerHelper.ParseAsJsonNode(example);
            }
        }

        if (context.JsonPropertyInfo is not null
            && context.JsonPropertyInfo.AttributeProvider is PropertyInfo propertyInfo
            && SchemaMetadataLookup.GetMetadata().TryGetValue(propertyInfo.LookupKey(), out var propertyMetadata))
        {
            // For all schemas, enrich with descriptions sourced from the documentation comments
            var propertyDescription = propertyMetadata.GetSummary();
            if (!string.IsNullOrEmpty(propertyDescription) && !string.IsNullOrEmpty(propertyMetadata.GetRemarks()))
            {
                propertyDescription = $"{propertyDescription} {propertyMetadata.GetRemarks()}";
            }
            else if (string.IsNullOrEmpty(propertyDescription))
            {
                propertyDescription = propertyMetadata.GetRemarks();
            }
            
            if (schema.Metadata is null || !schema.Metadata.TryGetValue(Constants.ExtensionsPatterns.XmlCommentsErrorDescription, out var descriptionObject) || string.IsNullOrEmpty(descriptionObject as string))
            {
                schema.Description = propertyDescription;

                var example = propertyMetadata?.Examples?.FirstOrDefault();
                if (example is not null)
                {
                    // Set schema example from documentation
                    schema.Example = JsonSerializerHelper.ParseAsJsonNode(example);
                }
            }
            else
            {
                // [0] Add property description to exception message
                if (!string.IsNullOrEmpty(propertyDescription))
                {
                    schema.Metadata[Constants.ExtensionsPatterns.XmlCommentsErrorExceptionDescription] = propertyDescription;
                }

                // [1] Add property example to exception message
                var example = propertyMetadata?.Examples?.FirstOrDefault();
                if (example is not null)
                {
                    // Set schema example from documentation
                    schema.Metadata[Constants.ExtensionsPatterns.XmlCommentsErrorExceptionExample] = JsonSerializerHelper.ParseAsJsonNode(example);
                }
            }
        }

        return Task.CompletedTask;
    }
}
