// Stands in for the Sheets API v4's server side (see SheetsService.cs): what the local folder does with its calls.
// A spreadsheet is its stored JSON; a batch update writes the given fields of the cells that updateCells names
// (the request that the callers send) into the sheet's grid data.
using System.Net;
using Newtonsoft.Json.Linq;
using Stubs.GoogleApis;

namespace Google.Apis.Sheets.v4;

internal sealed class SheetsApi() : LocalApi("v4/", "sheets")
{
    public override JToken Handle(LocalCall call)
    {
        var s = call.Segments;
        if (s is ["spreadsheets", _] && s[1].EndsWith(":batchUpdate"))
        {
            var path = new[] { "spreadsheets", s[1][..^":batchUpdate".Length] };
            var spreadsheet = Get(call, path);
            foreach (var request in (JArray)call.Body["requests"])
            {
                var update = request["updateCells"] ?? throw new LocalApiException(HttpStatusCode.BadRequest, "Not served here: " + request);
                UpdateCells(spreadsheet, update);
            }
            call.Store.Write(path, spreadsheet);
            return new JObject { ["spreadsheetId"] = path[1] };
        }
        return Rest(call);
    }

    protected override string IdField(string[] collection) => "spreadsheetId";

    private static void UpdateCells(JObject spreadsheet, JToken update)
    {
        var start = update["start"];
        var sheet = spreadsheet["sheets"]?.FirstOrDefault(x => (int?)x["properties"]?["sheetId"] == ((int?)start["sheetId"] ?? 0))
            ?? throw new LocalApiException(HttpStatusCode.BadRequest, "No sheet " + start["sheetId"]);
        var data = (JArray)(sheet["data"] ??= new JArray());
        if (data.Count == 0)
        {
            data.Add(new JObject());
        }
        var rows = (JArray)(data[0]["rowData"] ??= new JArray());
        var fields = ((string)update["fields"] ?? "*").Split(',').Select(f => f.Trim()).ToList();
        var rowIndex = (int?)start["rowIndex"] ?? 0;
        foreach (var row in (JArray)update["rows"])
        {
            while (rows.Count <= rowIndex)
            {
                rows.Add(new JObject());
            }
            var values = (JArray)(rows[rowIndex]["values"] ??= new JArray());
            var columnIndex = (int?)start["columnIndex"] ?? 0;
            foreach (JObject cell in row["values"] as JArray ?? new JArray())
            {
                while (values.Count <= columnIndex)
                {
                    values.Add(new JObject());
                }
                var target = (JObject)values[columnIndex];
                foreach (var property in cell.Properties().Where(p => fields.Contains("*") || fields.Contains(p.Name)))
                {
                    target[property.Name] = property.Value.DeepClone();
                }
                // A field path such as "userEnteredFormat.textFormat.link" writes that part alone.
                foreach (var path in fields.Where(f => f.Contains('.')))
                {
                    var names = path.Split('.');
                    var source = cell.SelectToken(path);
                    var parent = target;
                    foreach (var name in names[..^1])
                    {
                        parent = (JObject)(parent[name] ??= new JObject());
                    }
                    parent[names[^1]] = source?.DeepClone();
                }
                if (cell["userEnteredValue"] is JObject value)
                {
                    target["formattedValue"] = value["stringValue"] ?? value["formulaValue"];
                }
                columnIndex++;
            }
            rowIndex++;
        }
    }
}
