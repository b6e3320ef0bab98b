namespace MelveVia.Migrate.Migration.Google.Coop;

using System;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

/// <summary>
/// The request half of the Coop destination user resolver: the backend's answer for one source
/// identifier.
/// </summary>
public partial class CoopDestinationUserResolver
{
    /// <summary>
    /// An address in the answer maps the user, a 404 or an empty answer means no mapping, and any
    /// other outcome leaves the user unavailable.
    /// </summary>
    private async Task<CoopDestinationUserResolution> FetchDestinationUserAsync(string endpoint, string identifier, long tenantId)
    {
        try
        {
            using HttpResponseMessage response = await SendRequestAsync(endpoint).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                Log.Info("No Coop destination user for {Identifier} (tenant {TenantId})", identifier, tenantId);
                return CoopDestinationUserResolution.NoMapping();
            }

            if (!response.IsSuccessStatusCode)
            {
                Log.Warn("Coop destination user lookup for {Identifier} (tenant {TenantId}) answered {StatusCode}", identifier, tenantId, (int)response.StatusCode);
                return CoopDestinationUserResolution.Unavailable();
            }

            string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            DestinationUserPayload payload = string.IsNullOrWhiteSpace(body) ? null : JsonSerializer.Deserialize<DestinationUserPayload>(body);
            if (string.IsNullOrEmpty(payload?.Email))
            {
                return CoopDestinationUserResolution.NoMapping();
            }

            Log.Info("Resolved Coop destination user for {Identifier} (tenant {TenantId}) -> {DestinationEmail}", identifier, tenantId, payload.Email);
            return CoopDestinationUserResolution.Mapped(payload.Email);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
        {
            Log.Error(ex, "Coop destination user lookup for {Identifier} (tenant {TenantId}) failed; treating as unavailable.", identifier, tenantId);
            return CoopDestinationUserResolution.Unavailable();
        }
    }
}
