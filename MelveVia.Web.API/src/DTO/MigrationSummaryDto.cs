/*
 * Holds a per-archive summary of volume-cap and report flags as independent read/write properties.
 * Nothing ties ReportReady to ReportGeneratedOn, so an instance whose date was never set keeps
 * DateTime.MinValue whatever the flag says.
 */
using System;

namespace MelveVia.Web.API.DTO
{
    public class MigrationSummaryDto
    {
        private int archiveId;
        private bool volumeCapIsOver;
        /// <summary>
        /// Both sizes are long and hold whatever the caller assigns; VolumeCapIsOver is set
        /// separately and is not computed from them.
        /// </summary>
        private long volumeCapSize;
        private long volumeCapSizeDocuments;
        private bool cleanupContactsAvailable;
        private bool reportReady;
        private DateTime reportGeneratedOn;

        public MigrationSummaryDto()
        {
        }

        public int ArchiveId
        {
            get => archiveId;
            set => archiveId = value;
        }

        public bool VolumeCapIsOver
        {
            get => volumeCapIsOver;
            set => volumeCapIsOver = value;
        }

        public long VolumeCapSize
        {
            get => volumeCapSize;
            set => volumeCapSize = value;
        }

        public long VolumeCapSizeDocuments
        {
            get => volumeCapSizeDocuments;
            set => volumeCapSizeDocuments = value;
        }

        public bool CleanupContactsAvailable
        {
            get => cleanupContactsAvailable;
            set => cleanupContactsAvailable = value;
        }

        public bool ReportReady
        {
            get => reportReady;
            set => reportReady = value;
        }

        public DateTime ReportGeneratedOn
        {
            get => reportGeneratedOn;
            set => reportGeneratedOn = value;
        }
    }
}
