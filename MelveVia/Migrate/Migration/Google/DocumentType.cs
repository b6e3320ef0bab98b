/*
 * Numbers Google document kinds explicitly, with Other set to 5 between Ocr and Form.
 */
namespace MelveVia.Migrate.Migration.Google;

public enum DocumentType
{
    Text = 0,
    Spreadsheet = 1,
    Presentation = 2,
    Drawing = 3,
    Ocr = 4,
    Other = 5,
    Form = 6
}
