/*
 * Tallies one account's email and status with counts of successes, message errors and chat errors.
 */
namespace MelveVia.Migrate.Migration.Google.Vault
{
    public class MessageCSVResult
    {
        public string Email { get; set; }
        public string AccountStatus { get; set; }
        
        public int SuccessCount { get; set; }
        
        public int MessageErrorCount { get; set; }
        
        public int ChatErrorCount { get; set; }
    }
}
