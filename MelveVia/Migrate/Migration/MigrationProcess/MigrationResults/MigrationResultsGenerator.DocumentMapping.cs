using System.Text;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.MigrationProcess.MigrationResults
{
    public partial class MigrationResultsGenerator
    {
        /// <summary>
        ///     One row of DeviceMigration.csv, whose one column is "Name": the migrated document's name.
        /// </summary>
        private static string FormatDocumentMappingRow(InternalDocumentRecord record)
        {
            var line = new StringBuilder();
            line.AppendQuotedComma(record.Name);
            return line.ToString();
        }
    }
}
