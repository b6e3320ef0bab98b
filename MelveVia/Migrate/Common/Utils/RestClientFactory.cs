/*
 * Builds RestSharp clients that all share one System.Text.Json setup. Property names are
 * camelCase, null properties are left out when writing, and enums are written as camelCase
 * strings.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using RestSharp;
using RestSharp.Serializers.Json;

namespace MelveVia.Migrate.Common.Utils;

public static class RestClientFactory {
    private static readonly JsonSerializerOptions JsonSerializerOptions = new() {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) }
    };

    public static IRestClient CreateRestClient(RestClientOptions options) {
        ThrowIf.Argument.IsNull(options, nameof(options));

        return new RestClient(options, configureSerialization: config => {
            config.UseSystemTextJson(JsonSerializerOptions);
        });
    }

    public static IRestClient CreateRestClient(string baseUrl) {
        // A null, empty or whitespace-only base URL throws ArgumentException before any client is
        // built.
        ThrowIf.Argument.IsEmpty(baseUrl, nameof(baseUrl));

        return new RestClient(baseUrl, configureSerialization: config => {
            config.UseSystemTextJson(JsonSerializerOptions);
        });
    }
}
