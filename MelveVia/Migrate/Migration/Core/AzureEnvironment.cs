/*
 * Names the Azure cloud a tenant lives in. The later members are aliases that share an earlier
 * member's value, so parsing any alias gives the same cloud as its target.
 */
namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The Azure cloud that a tenant lives in.
    /// </summary>
    public enum AzureEnvironment
    {
        Default,
        China,
        Germany,
        USGovernmentL4,
        USGovernmentL5,
        PPE,
        Production = Default,
        Commercial = Default,
        AzureGlobalCloud = Default,
        AzureCloud = Default,
        AzureChina = China,
        AzureCn = China,
        AzureGermany = Germany,
        USGovernment = USGovernmentL4,
        AzureUSGovernment = USGovernmentL4,
        DoD = USGovernmentL5
    }
}
