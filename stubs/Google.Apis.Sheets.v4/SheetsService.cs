// Stands in for the Sheets API v4 client (package Google.Apis.Sheets.v4), which no registry serves: only the members that
// the callers use, written from those calls. Its calls are served from a local folder (see SheetsApi.cs).
using Google.Apis.Download;
using Google.Apis.Services;
using Google.Apis.Sheets.v4.Data;
using Google.Apis.Upload;
using Google.Apis.Util;
using Stubs.GoogleApis;

namespace Google.Apis.Sheets.v4;

public class SheetsService : LocalApiService
{
    public SheetsService(Initializer initializer) : base(initializer, new SheetsApi())
    {
        Spreadsheets = new SpreadsheetsResource(this);
    }

    public override string Name => "sheets";

    protected override string DefaultBaseUri => "https://sheets.googleapis.com/";

    public virtual SpreadsheetsResource Spreadsheets { get; }

    public static class Scope
    {
        public const string Spreadsheets = "https://www.googleapis.com/auth/spreadsheets";
    }
}

public class SpreadsheetsResource(IClientService service)
{
    public virtual GetRequest Get(string spreadsheetId) => new(service, spreadsheetId);

    public virtual BatchUpdateRequest BatchUpdate(BatchUpdateSpreadsheetRequest body, string spreadsheetId) => new(service, body, spreadsheetId);

    public class GetRequest(IClientService service, string spreadsheetId)
        : LocalApiRequest<Spreadsheet>(service, "GET", "v4/spreadsheets/{spreadsheetId}", null)
    {
        [RequestParameter("spreadsheetId", RequestParameterType.Path)]
        public virtual string SpreadsheetId { get; } = spreadsheetId;

        [RequestParameter("includeGridData", RequestParameterType.Query)]
        public virtual bool? IncludeGridData { get; set; }

        [RequestParameter("ranges", RequestParameterType.Query)]
        public virtual Repeatable<string> Ranges { get; set; }
    }

    public class BatchUpdateRequest(IClientService service, BatchUpdateSpreadsheetRequest body, string spreadsheetId)
        : LocalApiRequest<BatchUpdateSpreadsheetResponse>(service, "POST", "v4/spreadsheets/{spreadsheetId}:batchUpdate", body)
    {
        [RequestParameter("spreadsheetId", RequestParameterType.Path)]
        public virtual string SpreadsheetId { get; } = spreadsheetId;
    }
}
