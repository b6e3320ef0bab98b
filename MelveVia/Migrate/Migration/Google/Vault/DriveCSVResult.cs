using CsvHelper.Configuration;

namespace MelveVia.Migrate.Migration.Google.Vault;

/// <summary>
/// A row of a Drive export's count.csv: the number of files exported.
/// </summary>
public class DriveCSVResult
{
    public int Count { get; set; }
}

/// <summary>
/// A row of a Drive export's error.csv: the document that failed and why.
/// </summary>
public class DriveCSVError
{
    public string DocumentId { get; set; }

    public string ErrorDescription { get; set; }
}

/// <summary>
/// Maps the columns of error.csv by header name, with the spellings the file may use.
/// </summary>
public sealed class DriveErrorMap : ClassMap<DriveCSVError>
{
    public DriveErrorMap()
    {
        Map(m => m.DocumentId).Name("DocumentId", "Document ID", "DocID", "Doc ID");
        Map(m => m.ErrorDescription).Name("ErrorDescription", "Error Description", "Error");
    }
}
