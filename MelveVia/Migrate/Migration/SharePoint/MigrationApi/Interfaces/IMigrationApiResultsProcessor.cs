namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces
{
    using System;

    /// <summary>
    /// The MigrationApiResultsProcessor interface.
    /// </summary>
    public interface IMigrationApiResultsProcessor
    {
        /// <summary>
        /// Stop processing results.
        /// </summary>
        void Close(Action checkExceptions);

        /// <summary>
        /// Throws an exception if saving the results to the database failed.
        /// </summary>
        void ThrowIfError();

        /// <summary>
        /// Sets the list URL whose results this processor records.
        /// </summary>
        void Initialise(string listUrl);

        /// <summary>
        /// Clear/Stop the Results Processor completely and dereference it's Azure Tracker if it has one.
        /// </summary>
        void Clear();

        /// <summary>
        /// Adds a job to the queue to be processed.
        /// </summary>
        void Add(Models.ResultsJob resultsJob);

        /// <summary>
        /// Returns true if the queue is empty and no more items are being added.
        /// </summary>
        bool IsAddingCompleted();

        /// <summary>
        /// Returns true when the specified job has been completely processed.
        /// </summary>
        /// <param name="jobId">The job ID to check.</param>
        bool IsJobCompleted(Guid jobId);
    }
}
