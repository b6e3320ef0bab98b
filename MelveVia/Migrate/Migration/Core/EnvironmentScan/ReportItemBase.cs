using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan
{
    /// <summary>
    /// ReportType is fixed at construction; all other fields can be set by callers.
    /// </summary>
    public class ReportItemBase
    {
        /// <summary>
        /// Report Item Base Constructor.
        /// </summary>
        /// <param name="reportType">The desired <see cref="EnvironmentScanReportType"/>.</param>
        public ReportItemBase(EnvironmentScanReportType reportType)
        {
            // Each subclass passes its own report type here.
            ReportType = reportType;
        }


        /// <summary>
        /// Specifies this specific concreted class Report Type.
        /// </summary>
        public EnvironmentScanReportType ReportType { get; }
        
        /// <summary>
        /// The destitune migration platform for this report row item.
        /// </summary>
        public string ImportType { get; set; }

        /// <summary>
        /// The source owner of the underlying item.
        /// </summary>
        /// <remarks>Perhaps we should make this a more specific property.</remarks>
        public string ExportUserName { get; set; }

        /// <summary>
        /// The source owner of the underlying item.
        /// </summary>
        /// <remarks>Perhaps we should make this a more specific property.</remarks>
        public string ImportUserName { get; set; }

        /// <summary>
        /// The item id of the underlying item.
        /// </summary>
        /// <remarks>Perhaps we should make this a more specific property.</remarks>
        public string Id { get; set; }

        /// <summary>
        /// Indicates if the underlying item is folder (true) or not (false).
        /// </summary>
        public bool IsFolder { get; set; }

        /// <summary>
        /// Owner, at extraction time, for this course
        /// </summary>
        /// <remarks>Perhaps we should make this a more specific property.</remarks>
        public string Owner { get; set; }

        /// <summary>
        /// The path of the underlying item.
        /// </summary>
        /// <remarks>Perhaps we should make this a more specific property.</remarks>
        public string Path { get; set; }

        /// <summary>
        /// The root folder for this item.
        /// </summary>
        /// <remarks>Perhaps we should make this a more specific property.</remarks>
        public string RootFolder { get; set; }

        /// <summary>
        /// The specific scan depth for this item.
        /// </summary>
        public long Depth { get; set; }

        /// <summary>
        /// The file size of the given item, GMail likes to apply this for Google Drive Files in the case of "File too large to migrate" messages. 
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// The specific item name for the given row.
        /// </summary>
        /// <remarks>This is an inherited field needed for Migration Report Permission Rows.</remarks>
        public string ItemName { get; set; }

        /// <summary>
        /// The creation date of the underlying item.
        /// </summary>
        /// <remarks>Perhaps we should make this a more specific vs. Microsoft specific property.</remarks>
        public DateTime Created { get; set; }

        /// <summary>
        /// The last updated date of the underlying item.
        /// </summary>
        /// <remarks>Perhaps we should make this a more specific vs. Microsoft specific property.</remarks>
        public DateTime Updated { get; set; }

        /// <summary>
        /// Specifies if the top folder belong to a migration and needs to be migrated as part of a Teams Content.
        /// </summary>
        /// <remarks>Default is false.</remarks>
        public bool MigrateTopFolder { get; set; }
    }
}
