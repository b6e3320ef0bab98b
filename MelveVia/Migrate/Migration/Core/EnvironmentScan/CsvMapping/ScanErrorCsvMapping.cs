/*
 * Maps ScanErrorEntity to a two-column CSV through CsvHelper, with the user ID in column 0 and the
 * message in column 1.
 */
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics.File;
using CsvHelper.Configuration;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.CsvMapping;

public class ScanErrorCsvMapping : ClassMap<ScanErrorEntity>
{
    public ScanErrorCsvMapping()
    {
        Map(m => m.UserId).Name("User ID").Index(0);
        Map(m => m.Message).Name("Message").Index(1);
    }
}
