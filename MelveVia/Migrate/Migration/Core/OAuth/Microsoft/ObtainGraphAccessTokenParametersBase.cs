using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core.OAuth.Microsoft
{
    /// <summary>
    /// Common fields of Graph token requests; the subclasses' keys are built from these plus their
    /// own secret.
    /// </summary>
    public abstract class ObtainGraphAccessTokenParametersBase
    {
        public string Scope { get; set; }
        public string ClientId { get; set; }
        public string? Tenant { get; set; }
        public AzureEnvironment Environment { get; set; }
        /// <summary>
        /// The JSON output includes only the common fields above.
        /// </summary>
        public override string ToString() => JsonConvert.SerializeObject(new { Scope, ClientId, Tenant, Environment });
    }
}
