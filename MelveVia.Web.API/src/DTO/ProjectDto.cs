/*
 * Holds project-level flags and a domain name for the API. Every flag starts false and Domain
 * starts as "", and each value is set independently with no check against the others.
 */
using System;

namespace MelveVia.Web.API.DTO
{
    public class ProjectDto
    {
        private Guid id;
        /// <summary>
        /// IsSelected is stored alongside the persisted-looking flags but is handled the same way,
        /// as a plain settable bool.
        /// </summary>
        private bool isSelected;

        private bool sendSummaryEmailEnabled;
        private bool isArchived;
        /// <summary>
        /// StoreHistoryInSqlite is only a carried flag. Nothing in this class acts on it.
        /// </summary>
        private bool storeHistoryInSqlite;
        private bool hasFullDomainStats;
        private string domain = string.Empty;

        public ProjectDto()
        {
        }

        public Guid Id
        {
            get => id;
            set => id = value;
        }

        public bool IsSelected
        {
            get => isSelected;
            set => isSelected = value;
        }

        public string Domain
        {
            get => domain;
            set => domain = value;
        }

        public bool SendSummaryEmailEnabled
        {
            get => sendSummaryEmailEnabled;
            set => sendSummaryEmailEnabled = value;
        }

        public bool IsArchived
        {
            get => isArchived;
            set => isArchived = value;
        }

        public bool StoreHistoryInSqlite
        {
            get => storeHistoryInSqlite;
            set => storeHistoryInSqlite = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the project has full domain stats.
        /// </summary>
        public bool HasFullDomainStats
        {
            get => hasFullDomainStats;
            set => hasFullDomainStats = value;
        }
    }
}
