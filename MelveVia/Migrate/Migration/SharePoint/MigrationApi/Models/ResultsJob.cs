using System;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models
{
    /// <summary>
    /// One job event handed to the results processor: the job, its status, and the batch result or
    /// fatal message the event carried.
    /// </summary>
    public class ResultsJob
    {
        public Guid JobId { get; set; }

        public MigrationStatus MigrationStatus { get; set; }

        public MigrationApiBatchResult Result { get; set; }

        public string FatalErrorMessage { get; set; }
    }
}
