/*
 * Carries a mail hold's id, name, corpus, search term and date range for passing to the Vault
 * service.
 */
using System;

namespace MelveVia.Migrate.Migration.Google.Vault
{
    public class HoldData
    {
        public string HoldId { get; set; }
        public string HoldName { get; set; }
        public string Corpus { get; set; }
        public string Term { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
