// Stands in for the Sheets API v4's server side (see SheetsService.cs): what the local folder does with its calls.
// A spreadsheet is a file of the caller's Drive (see EditorFiles.cs): an uploaded Excel file is read into its sheets'
// cells (values, formulas and hyperlinks). A batch update writes the given fields of the cells that updateCells names
// (the request that the callers send) into the sheet's grid data.
using System.Globalization;
using System.Net;
using DocumentFormat.OpenXml.Packaging;
using Newtonsoft.Json.Linq;
using Stubs.GoogleApis;
using X = DocumentFormat.OpenXml.Spreadsheet;

namespace Google.Apis.Sheets.v4;

internal sealed class SheetsApi() : LocalApi("v4/", "drive")
{
    public override bool KeepsUsersApart => true;

    public override JToken Handle(LocalCall call)
    {
        var s = call.Segments;
        if (s is ["spreadsheets", _] && call.Method == "GET")
        {
            // includeGridData and ranges go unread, so every sheet comes back with its cells; the
            // Sheets API leaves grid data out unless includeGridData is true.
            return Spreadsheet(call, s[1]);
        }
        if (s is ["spreadsheets", _] && s[1].EndsWith(":batchUpdate"))
        {
            var path = new[] { "spreadsheets", s[1][..^":batchUpdate".Length] };
            var spreadsheet = Spreadsheet(call, path[1]);
            foreach (var request in (JArray)call.Body["requests"])
            {
                var update = request["updateCells"] ?? throw new LocalApiException(HttpStatusCode.BadRequest, "Not served here: " + request);
                UpdateCells(spreadsheet, update);
            }
            EditorFiles.Write(call, path[1], spreadsheet);
            // Only spreadsheetId is returned; the Sheets API also returns replies, one per
            // request.
            return new JObject { ["spreadsheetId"] = path[1] };
        }
        return Rest(call);
    }

    protected override string IdField(string[] collection) => "spreadsheetId";

    private static JObject Spreadsheet(LocalCall call, string id)
    {
        var spreadsheet = EditorFiles.Read(call, id, (content, title) => new JObject
        {
            ["properties"] = new JObject { ["title"] = title },
            ["sheets"] = EditorFiles.IsPackage(content) ? FromExcel(content)
                : new JArray(new JObject { ["properties"] = new JObject { ["sheetId"] = 0, ["title"] = "Sheet1" } }),
        });
        spreadsheet["spreadsheetId"] = id;
        return spreadsheet;
    }

    /// <summary>The sheets of an Excel file: each cell's value or formula, its text and its hyperlink.</summary>
    private static JArray FromExcel(byte[] content)
    {
        using var excel = SpreadsheetDocument.Open(new MemoryStream(content), false);
        var book = excel.WorkbookPart;
        var strings = book.SharedStringTablePart?.SharedStringTable.Elements<X.SharedStringItem>().Select(i => i.InnerText).ToList() ?? new List<string>();
        var sheets = new JArray();
        foreach (var sheet in book.Workbook.Sheets.Elements<X.Sheet>())
        {
            var part = (WorksheetPart)book.GetPartById(sheet.Id);
            var links = part.Worksheet.Descendants<X.Hyperlink>().Where(h => h.Id != null)
                .ToDictionary(h => h.Reference.Value, h => part.HyperlinkRelationships.FirstOrDefault(r => r.Id == h.Id)?.Uri.ToString());
            var rows = new JArray();
            foreach (var cell in part.Worksheet.Descendants<X.Cell>())
            {
                var reference = cell.CellReference.Value;
                var letters = reference.TakeWhile(char.IsLetter).ToArray();
                var (row, column) = (int.Parse(reference[letters.Length..]) - 1, letters.Aggregate(0, (n, c) => n * 26 + char.ToUpperInvariant(c) - 'A' + 1) - 1);
                while (rows.Count <= row)
                {
                    rows.Add(new JObject { ["values"] = new JArray() });
                }
                var values = (JArray)rows[row]["values"];
                while (values.Count <= column)
                {
                    values.Add(new JObject());
                }
                var text = cell.DataType?.Value == X.CellValues.SharedString ? strings[int.Parse(cell.CellValue.Text)]
                    : cell.DataType?.Value == X.CellValues.InlineString ? cell.InlineString.InnerText : cell.CellValue?.Text;
                // formattedValue is the stored text with no number format applied, and a boolean
                // cell becomes a stringValue; the Sheets API formats the value and gives
                // boolValue.
                values[column] = new JObject
                {
                    ["userEnteredValue"] = cell.CellFormula != null ? new JObject { ["formulaValue"] = "=" + cell.CellFormula.Text }
                        : cell.DataType == null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? new JObject { ["numberValue"] = number }
                        : new JObject { ["stringValue"] = text },
                    ["formattedValue"] = text,
                    ["hyperlink"] = links.GetValueOrDefault(reference),
                };
            }
            sheets.Add(new JObject
            {
                ["properties"] = new JObject { ["sheetId"] = sheets.Count, ["title"] = sheet.Name.Value },
                ["data"] = new JArray(new JObject { ["startRow"] = 0, ["startColumn"] = 0, ["rowData"] = rows }),
            });
        }
        return sheets;
    }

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
                // A top-level field named in fields but absent from the cell keeps its old value,
                // whereas the Sheets API clears it.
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
                    // A written formula is not computed: formattedValue becomes the formula text,
                    // not its result as in the Sheets API.
                    target["formattedValue"] = value["stringValue"] ?? value["formulaValue"];
                }
                columnIndex++;
            }
            rowIndex++;
        }
    }
}
