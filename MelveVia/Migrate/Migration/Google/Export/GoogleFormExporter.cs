/*
 * Exports a Google Form for a user in one of two ways: as a zip archive holding an HTML rendering
 * of the form, the form's downloaded images and a CSV of its responses, or as the response CSV
 * alone. Both public entry points fetch the form and every page of its responses through a Forms
 * service, then pass them to a builder. ExportForm builds the archive and CreateResponsesStream
 * builds the CSV alone. Each builder first maps every question id to a column title and then hands
 * that map to DumpCsv, which writes the header row and one line per response. Output goes to
 * temp-file backed hashing streams that delete their files on dispose. The returned stream belongs
 * to the caller, and each entry point stores its content hash on the document.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Forms.v1;
using Google.Apis.Forms.v1.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using NLog;

namespace MelveVia.Migrate.Migration.Google.Export;

/// <summary>
/// Class to export a Google Form.
/// </summary>
public static class GoogleFormExporter
{
    /// <summary>
    /// One logger is shared by every method, and all trace and warning messages in this class are
    /// written under the same logger name.
    /// </summary>
    private static readonly Logger _logger = LogManager.GetLogger("GoogleFormExporter");

    /// <summary>
    /// Builds the full archive export for one form and returns it rewound to the start, ready to
    /// read. Along the way it sets document.DestinationContentHash as a side effect. All four
    /// arguments are checked first, so a null configuration or document, or an empty user email or
    /// form id, fails before any remote call is made.
    /// </summary>
    public static Stream ExportForm(Configuration configuration, InternalDocument document, string userEmail, string formId)
    {
        Common.ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        Common.ThrowIf.Argument.IsNull(document, nameof(document));
        Common.ThrowIf.Argument.IsEmpty(userEmail, nameof(userEmail));
        Common.ThrowIf.Argument.IsEmpty(formId, nameof(formId));
        _logger.Trace("Start exporting form '{FormId}' for user {User}.", formId, userEmail);

        // The Forms service is created for the given user. The form definition and its responses
        // are then read with blocking Execute calls, so a failure on either request surfaces here
        // as an exception.
        var service = new GoogleServiceFactory(configuration).FormsService(userEmail, true);
        var form = service.Forms.Get(formId).Execute();

        _logger.Trace("Getting responses for form '{FormId}'.", formId);
        // ListResponses follows every page token, so the count logged below covers all responses
        // and not just the first page; it logs 0 when the response list is null.
        var responses = ListResponses(service, formId);
        _logger.Trace("{ResponseCount} responses returned for form '{FormId}'.", responses.Responses?.Count ?? 0, formId);
        // This overload returns its archive already rewound to the start. That is why the hash
        // copy that follows can read the whole archive from the beginning.
        var fileStream = ExportForm(configuration, form, responses);
        // The hash is taken over a copy of the archive, so this reads the returned stream to its
        // end; the stream is rewound before it is returned.
        document.DestinationContentHash = GetDestinationContentHash(configuration, fileStream, document.Id);
        // The hash copy leaves the stream at its end, so it has to be rewound here; without this,
        // the caller would read nothing.
        fileStream.Seek(0, SeekOrigin.Begin);
        return fileStream;
    }

    /// <summary>
    /// Renders the form as HTML and its responses as CSV, and packs both into a zip. Any images the
    /// form contains are downloaded into the same zip beside the HTML. Each item type has its own
    /// HTML shape. While the items are rendered, questionTitleByQuestionId is filled in item order,
    /// and DumpCsv later uses that same order for the CSV columns.
    /// </summary>
    public static ResettableCryptoStream ExportForm(Configuration configuration, Form form, ListFormResponsesResponse listFormResponsesResponse)
    {
        Common.ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        Common.ThrowIf.Argument.IsNull(form, nameof(form));
        Common.ThrowIf.Argument.IsNull(listFormResponsesResponse, nameof(listFormResponsesResponse));

        // documentName is taken from the document title, not the form's display title, and it
        // names both files inside the archive.
        var documentName = form.Info.DocumentTitle;
        var questionTitleByQuestionId = new Dictionary<string, string>();

        // Each stream gets its own new Guid under the same temp folder, so the three backing files
        // never clash. The HTML and CSV files are only scratch space, because their contents end
        // up inside the zip.
        var htmlPath = configuration.StorageContext.GetTempFolder(configuration.ApplicationName) + Guid.NewGuid();
        var csvPath = configuration.StorageContext.GetTempFolder(configuration.ApplicationName) + Guid.NewGuid();
        var zipPath = configuration.StorageContext.GetTempFolder(configuration.ApplicationName) + Guid.NewGuid();
        // This stream is kept out of the using blocks because it is the return value. Once it is
        // returned the caller owns it, and its backing file is deleted only when the caller
        // disposes it. Unlike the scratch streams, its second hash type comes from the
        // configuration.
        var fileStream = new ResettableCryptoStream(zipPath, FileHashType.MD5, FileHashUtils.GetImportType(configuration), BackingFileOperation.DeleteOnDispose);
        using (var htmlOutputStream = new ResettableCryptoStream(htmlPath, FileHashType.MD5, FileHashType.MD5, BackingFileOperation.DeleteOnDispose))
        using (var csvOutputStream = new ResettableCryptoStream(csvPath, FileHashType.MD5, FileHashType.MD5, BackingFileOperation.DeleteOnDispose))
        using (var htmlWriter = new StreamWriter(htmlOutputStream))
        using (var csvWriter = new StreamWriter(csvOutputStream))
        {
            // Disposing the ZipOutputStream at the end of this block writes the archive's closing
            // records. That is why the stream is rewound only after this block ends.
            using (var zipOutputStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(fileStream))
            {
                // This Write call has no format arguments, so the text is written as is and the
                // CSS braces need no escaping. The next call passes arguments and so goes through
                // string formatting, where any literal brace would have to be doubled.
                htmlWriter.Write(@"<html xmlns=""http://www.w3.org/1999/xhtml"" xml:lang=""en"" lang=""en"" dir=""ltr""><head><style>.form-column{margin:auto;max-width:90vw;width:640px;}.form-header{padding-bottom:16px;margin-top:12px;
background-color:#fff;border:1px solid #dadce0;border-radius:8px;margin-bottom:12px;padding:24px;padding-top:22px;position:relative;}.form-header-top{background-color:rgb(103,58,183);color:rgba(255,255,255,1);
border-top-left-radius:8px;border-top-right-radius:8px;height:10px;left:-1px;position:absolute;top:-1px;width:calc(100% + 2px);}.form-body{color:#202124;background-color:transparent;-webkit-box-shadow:none;
box-shadow:none;margin-bottom:0;padding-bottom:0;word-wrap:break-word;}.form-question{-webkit-transition:background-color 200ms cubic-bezier(0,0,0.2,1);transition:background-color 200ms cubic-bezier(0,0,0.2,1);
background-color:#fff;border:1px solid #dadce0;border-radius: 8px;margin-bottom: 12px;padding: 24px;page-break-inside: avoid;word-wrap: break-word;}.form-question-header {font-size: 16px;letter-spacing: .1px;
line-height: 24px;color: #202124;font-weight: 400;width: 100%;word-break: break-word;margin-bottom: 16px;}.form-textarea {-webkit-box-sizing: border-box;-moz-box-sizing: border-box;box-sizing: border-box;border: none;
display: block;margin: 0;outline: none;padding: 0;resize: none;white-space: pre-wrap;word-wrap: break-word;z-index: 0;overflow-y: visible;overflow-x: hidden;font-size: 14px;font-weight: 400;letter-spacing: .2px;color: #202124;}
.form-line {bottom: -2px;background-color: rgba(0,0,0,.12);height: 1px;left: 0;margin: 0;padding: 0;width: 100%;}input[type=checkbox], input[type=radio] {vertical-align: middle;position: relative;bottom: .08em;margin-left: 0px}
input[type=radio] { bottom: 0.2em; }.form-flexrow {display: -webkit-box;display: -webkit-flex;display: flex;-webkit-align-items: flex-start;align-items: flex-start;-webkit-flex-direction: row;flex-direction: row;width: 100%;}
.form-flexcolumn {-webkit-box-align: stretch;box-align: stretch;-webkit-align-items: stretch;align-items: stretch;display: -webkit-box;display: -webkit-flex;display: flex;-webkit-box-flex: 1;box-flex: 1;
-webkit-flex-grow: 1;flex-grow: 1;-webkit-flex-direction: column;flex-direction: column;text-align: center;}.form-flexcolumn-row {-webkit-box-align: center;box-align: center;-webkit-align-items: center;align-items: center;
display: -webkit-box;display: -webkit-flex;display: flex;box-pack: center;-webkit-box-pack: center;-webkit-justify-content: center;justify-content: center;min-height: 3em;font-family: Roboto,Arial,sans-serif;font-size: 14px;
font-weight: 400;letter-spacing: .2px;line-height: 20px;color: #202124;}.form-grid-cell {display: table-cell;height: 2.5em;min-width: 48px;padding: 0.25em;text-align: center;vertical-align: middle;width: 120px;}
.form-grid-row-header {border-bottom-left-radius: 4px;border-top-left-radius: 4px;min-width: 48px;max-width: 288px;padding: 8px;text-align: left;}.form-section-header{border-top-left-radius: 8px;
border-top-right-radius: 8px;background-color: rgb(103, 58, 183);color: rgba(255, 255, 255, 1);padding: 12px 24px;word-wrap: break-word;font-size: 16px;}.form-section-description {color: #202124;background-color: #fff;
border-top: none;border: 1px solid #dadce0;border-bottom-left-radius: 8px;border-bottom-right-radius: 8px;margin-bottom: 12px;padding: 24px;padding-left: 17px;word-wrap: break-word;font-size: 14px;}</style></head>");
                // The {0} and {1} placeholders take the HTML-encoded form title and description.
                // The elements opened here are closed by the final Write after the item loop.
                htmlWriter.Write(@"<body style=""background-color: #ede7f6;font-family: Roboto,RobotoDraft,Helvetica,Arial,sans-serif;margin: 0;"">
<div class=""form-column"">
<form method = ""post"" style=""display: block;margin-top: 0em;"">
<div style = ""background-color: transparent;-webkit-box-shadow: none;box-shadow: none;margin-bottom: 0;padding-bottom: 0;word-wrap: break-word;"">
<div class=""form-header"">
<div class=""form-header-top""></div>
<div>
<div style=""-webkit-box-sizing: border-box;box-sizing: border-box;font-size: 32px;font-weight: 400;line-height: 40px;color: #202124;line-height: 135%;max-width: 100%;min-width: 0%;"">{0}</div>
<div style=""white-space: pre-wrap;font-size: 14px;font-weight: 400;letter-spacing: .2px;line-height: 20px;color: #202124;margin-top: 12px;"">{1}</div>
</div>
</div>
<div class=""form-body"">", WebUtility.HtmlEncode(form.Info.Title), WebUtility.HtmlEncode(form.Info.Description));

                _logger.Trace("Exporting form '{FormName}'.", documentName);
                // A form with no items still produces a valid page with only the header. It also
                // produces an empty title map, so the CSV holds just the three fixed columns.
                if (form.Items != null)
                {
                    foreach (var item in form.Items)
                    {
                        if (item.QuestionItem != null)
                        {
                            // The item title becomes the CSV column header for this question id.
                            // Dictionary.Add throws if the same question id shows up twice, which
                            // would abort the export.
                            questionTitleByQuestionId.Add(item.QuestionItem.Question.QuestionId, item.Title);
                            htmlWriter.Write(@"<div class=""form-question""><div class=""form-question-header""><div style=""max-width: 100%;min-width: 0%;position: relative;"">{0}</div></div>", WebUtility.HtmlEncode(item.Title));
                            // The image is stored in the zip under its own file name, and the img
                            // tag points to that name, so the HTML shows it from next to itself in
                            // the archive. If the download or the zip write fails, the warning is
                            // logged, the export goes on, and the tag points to the remote content
                            // URI instead.
                            if (item.QuestionItem.Image != null && !string.IsNullOrEmpty(item.QuestionItem.Image.ContentUri))
                            {
                                string fileName;
                                try
                                {
                                    fileName = Path.GetFileName(item.QuestionItem.Image.ContentUri);
                                    using var webClient = new WebClient();
                                    using var responseStream = webClient.OpenRead(item.QuestionItem.Image.ContentUri);
                                    ZipUtils.AddStreamToZipFile(zipOutputStream, fileName, responseStream, 5, false);
                                }
                                catch (Exception ex)
                                {
                                    fileName = item.QuestionItem.Image.ContentUri;
                                    _logger.Warn(ex, "Error downloading image file '{FormUrl}'.", item.QuestionItem.Image.ContentUri);
                                }

                                htmlWriter.Write(@"<div style=""margin-top:10px;margin-bottom:4px;"">");
                                htmlWriter.Write(@"<img src=""" + WebUtility.HtmlEncode(fileName) + @""" style=""border:none;max-width:100%;""></div>");
                            }

                            htmlWriter.Write("<div>");
                            // Only the first question kind that is set gets rendered, checked in
                            // the order choice, text, scale, date, time, file upload. A question
                            // that matches none of these still gets its title and an empty wrapper
                            // div.
                            if (item.QuestionItem.Question?.ChoiceQuestion != null)
                            {
                                switch (item.QuestionItem.Question.ChoiceQuestion.Type)
                                {
                                    case "RADIO":
                                        // Every option in a radio group shares the question id as
                                        // its name, so a browser allows only one of them to be
                                        // checked. An option with a null Value is shown as
                                        // "Other...".
                                        foreach (Option option in item.QuestionItem.Question.ChoiceQuestion.Options)
                                        {
                                            string value = option.Value ?? "Other...";
                                            htmlWriter.Write(@"<div style=""padding-top: 8px; padding-bottom: 8px;""><input type =""{0}"" name=""{1}"" value=""{2}""><label for=""{1}"" style=""padding-left: 10px"">{2}</label></div>", "radio", WebUtility.HtmlEncode(item.QuestionItem.Question.QuestionId), WebUtility.HtmlEncode(value));
                                        }
                                        break;
                                    case "CHECKBOX":
                                        // This follows the radio case, with checkboxes sharing the
                                        // question id as their name, so several can be checked at
                                        // once.
                                        foreach (Option option in item.QuestionItem.Question.ChoiceQuestion.Options)
                                        {
                                            string value = option.Value ?? "Other...";
                                            htmlWriter.Write(@"<div style=""padding-top: 8px; padding-bottom: 8px;""><input type =""{0}"" name=""{1}"" value=""{2}""><label for=""{1}"" style=""padding-left: 10px"">{2}</label></div>", "checkbox", WebUtility.HtmlEncode(item.QuestionItem.Question.QuestionId), WebUtility.HtmlEncode(value));
                                        }
                                        break;
                                    // Each option's encoded text serves as both the value and the
                                    // visible label, and a null Value again shows as "Other...".
                                    case "DROP_DOWN":
                                        htmlWriter.Write(@"<div style =""padding-top: 8px; padding-bottom: 8px;"" >");
                                        htmlWriter.Write(@"<select name =""" + WebUtility.HtmlEncode(item.QuestionItem.Question.QuestionId) + @""" style=""border-color: rgba(0, 0, 0, .12); height: 24px; padding-left: 8px; padding-right: 8px; margin-left: 0px;"">");
                                        foreach (Option option in item.QuestionItem.Question.ChoiceQuestion.Options)
                                        {
                                            string optionValue = WebUtility.HtmlEncode(option.Value ?? "Other...");
                                            htmlWriter.Write($@"<option value=""{optionValue}"">{optionValue}</option>");
                                        }
                                        htmlWriter.Write("</select></div>");
                                        break;
                                    default:
                                        // Any choice type other than RADIO, CHECKBOX or DROP_DOWN
                                        // throws. This aborts the whole export, because nothing
                                        // here catches it.
                                        throw new NotImplementedException("not supported choice question type");
                                }
                            }
                            else if (item.QuestionItem.Question?.TextQuestion != null)
                            {
                                // Paragraph is a nullable bool. Only an explicit true renders a
                                // three-row textarea, while null or false renders a single-line
                                // text input.
                                if (item.QuestionItem.Question.TextQuestion.Paragraph != null && item.QuestionItem.Question.TextQuestion.Paragraph == true)
                                    htmlWriter.Write(@"<div style=""padding-top: 14px""><textarea class=""form-textarea"" rows=""3"" placeholder=""Your answer"" style=""min-width: 100%""></textarea><div class=""form-line""></div></div>");
                                else
                                    htmlWriter.Write(@"<div style=""padding-top: 14px""><input class=""form-textarea"" type=""text"" placeholder=""Your answer"" style=""min-width: 100%; border: none""><div class=""form-line""></div></div>");
                            }
                            else if (item.QuestionItem.Question?.ScaleQuestion != null)
                            {
                                // The scale is laid out as a flex row. A column with the low label
                                // comes first, then one column per step with its number above a
                                // radio button, and then a column with the high label.
                                htmlWriter.Write(@"<div class=""form-flexrow"">");
                                htmlWriter.Write(@"<div class=""form-flexcolumn"" style=""max-width:35%;"">");
                                htmlWriter.Write(@"<div class=""form-flexcolumn-row""></div>");
                                htmlWriter.Write(@"<div class=""form-flexcolumn-row"">" + WebUtility.HtmlEncode(item.QuestionItem.Question.ScaleQuestion.LowLabel) + "</div>");
                                htmlWriter.Write(@"</div>");
                                // A missing bound falls back to 1 for low and 5 for high. If the
                                // bounds are not strictly increasing, both are reset: Low 3 with
                                // High 3 gives 1 to 5, which is five radios.
                                int low = item.QuestionItem.Question.ScaleQuestion.Low ?? 1;
                                int high = item.QuestionItem.Question.ScaleQuestion.High ?? 5;
                                if (low >= high)
                                {
                                    low = 1;
                                    high = 5;
                                }

                                // The loop includes both ends, so Low 0 with High 10 draws 11
                                // radio columns, numbered 0 to 10, and all of them share the
                                // question id as their name.
                                for (int i = low; i < high + 1; ++i)
                                {
                                    htmlWriter.Write(@"<div class=""form-flexcolumn"" style=""max-width:35%;"">");
                                    htmlWriter.Write($@"<div class=""form-flexcolumn-row"">{i}</div>");
                                    htmlWriter.Write(@"<div class=""form-flexcolumn-row""><input type=""radio"" name=""" + WebUtility.HtmlEncode(item.QuestionItem.Question.QuestionId) + @""" style=""margin: 4px 0px 0px 0px;""></div>");
                                    htmlWriter.Write(@"</div>");
                                }

                                htmlWriter.Write(@"<div class=""form-flexcolumn"" style=""max-width:35%;"">");
                                htmlWriter.Write(@"<div class=""form-flexcolumn-row""></div>");
                                htmlWriter.Write(@"<div class=""form-flexcolumn-row"">" + WebUtility.HtmlEncode(item.QuestionItem.Question.ScaleQuestion.HighLabel) + "</div></div>");
                                htmlWriter.Write("</div>");
                            }
                            else if (item.QuestionItem.Question?.DateQuestion != null)
                            {
                                // Date, time and file upload questions get only a static
                                // placeholder control, since no answer data is drawn into the
                                // HTML.
                                htmlWriter.Write(@"<div style=""width:127px;"">");
                                htmlWriter.Write(@"<div style=""font-size:12px;font-weight:400;letter-spacing:.3px;line-height:16px;color:#70757a;margin-bottom: 14px;"">Date:</div>");
                                htmlWriter.Write(@"<input type=""date"" style=""border: none; margin-bottom: 5px;"">");
                                htmlWriter.Write(@"<div class=""form-line""></div></div>");
                            }
                            else if (item.QuestionItem.Question?.TimeQuestion != null)
                            {
                                htmlWriter.Write(@"<div style=""width:70px;"">");
                                htmlWriter.Write(@"<div style=""font-size:12px;font-weight:400;letter-spacing:.3px;line-height:16px;color:#70757a;margin-bottom: 14px;"">Time:</div>");
                                htmlWriter.Write(@"<input type=""time"" style=""border: none; margin-bottom: 5px;"">");
                                htmlWriter.Write(@"<div class=""form-line""></div></div>");
                            }
                            else if (item.QuestionItem.Question?.FileUploadQuestion != null)
                            {
                                htmlWriter.Write(@"<div><div style=""padding-top:8px;padding-bottom: 8px;"">");
                                htmlWriter.Write(@"<button style=""background:white;border-color:rgba(0, 0, 0, .12);height:24px;padding-left:8px;padding-right:8px;margin-left:0px;"">Add File</button>");
                                htmlWriter.Write(@"</div></div>");
                            }
                            // This closes the answer div opened before the question-kind checks
                            // and the question container opened with the title.
                            htmlWriter.Write("</div></div>");
                        }
                        else if (item.QuestionGroupItem != null)
                        {
                            // A grid item becomes a CSS table. The header row has one cell per
                            // column option, and each grid row question becomes one table row of
                            // inputs under those cells.
                            htmlWriter.Write(@"<div class=""form-question""><div class=""form-question-header""><div style=""max-width: 100%;min-width: 0%;position: relative;"">{0}</div></div>", WebUtility.HtmlEncode(item.Title));
                            htmlWriter.Write(@"<div style=""overflow-x:auto;overflow-y:hidden;"">");
                            htmlWriter.Write(@"<div style=""border-collapse:collapse;display:table;width:100%;"">");
                            htmlWriter.Write(@"<div style=""display:table-row;"">");
                            htmlWriter.Write(@"<div class=""form-grid-row-header""></div>");
                            int columnCount = 0;
                            foreach (var option in item.QuestionGroupItem.Grid.Columns.Options)
                            {
                                // A column option flagged IsOther is labelled "Other" whatever its
                                // Value holds.
                                htmlWriter.Write(@"<div class=""form-grid-cell"">" + WebUtility.HtmlEncode(option.IsOther == true ? "Other" : option.Value) + "</div>");
                                // columnCount records how many header cells were written, so that
                                // every row below draws exactly that many inputs and stays lined
                                // up with the headers.
                                ++columnCount;
                            }

                            htmlWriter.Write("</div>");

                            string htmlType = "checkbox";
                            // Only a column type of exactly "RADIO" gives radio buttons; any other
                            // value, including null, falls back to checkboxes.
                            if (item.QuestionGroupItem.Grid.Columns.Type == "RADIO")
                            {
                                htmlType = "radio";
                            }
                            foreach (var question in item.QuestionGroupItem.Questions)
                            {
                                // Each grid row is a question of its own with its own id, and so
                                // its own CSV column. For example, a grid titled "Rating" with a
                                // row titled "Speed" gets the header "Rating [Speed]". A repeated
                                // id throws, as it does for single questions.
                                questionTitleByQuestionId.Add(question.QuestionId, item.Title + " [" + question.RowQuestion.Title + "]");
                                htmlWriter.Write(@"<div style=""display:table-row;"">");
                                htmlWriter.Write(@"<div class=""form-grid-row-header"">" + WebUtility.HtmlEncode(question.RowQuestion.Title) + "</div>");
                                for (int i = 0; i < columnCount; ++i)
                                {
                                    // All inputs in a row share that row's question id as their
                                    // name. With radios this allows one choice per row.
                                    htmlWriter.Write($@"<div class=""form-grid-cell""><input type=""{htmlType}"" name=""{WebUtility.HtmlEncode(question.QuestionId)}"" style=""margin:0px;""></div>");
                                }
                                htmlWriter.Write("</div>");
                            }

                            // This closes the table, the scroll wrapper and the question container
                            // opened for the grid.
                            htmlWriter.Write("</div></div></div>");
                        }
                        else if (item.TextItem != null)
                        {
                            // A text item is a plain title and description card. It holds no
                            // answer, so it adds no CSV column.
                            htmlWriter.Write(@"<div class=""form-question""><div class=""form-question-header""><div style=""max-width: 100%;min-width: 0%;position: relative;"">{0}</div></div>", WebUtility.HtmlEncode(item.Title));
                            htmlWriter.Write(@"<div style=""font-size:14px;"">" + WebUtility.HtmlEncode(item.Description) + "</div>");
                            htmlWriter.Write("</div>");
                        }
                        else if (item.ImageItem != null)
                        {
                            // Image items follow the same rule as question images: the image is
                            // stored in the zip and given a relative src, or on failure the remote
                            // URI is used and a warning is logged. The rendered width is the
                            // item's width property in pixels, capped at the page width by
                            // max-width.
                            string fileName;
                            try
                            {
                                fileName = Path.GetFileName(item.ImageItem.Image.ContentUri);
                                using var webClient = new WebClient();
                                using var responseStream = webClient.OpenRead(item.ImageItem.Image.ContentUri);
                                ZipUtils.AddStreamToZipFile(zipOutputStream, fileName, responseStream, 5, false);
                            }
                            catch (Exception ex)
                            {
                                fileName = item.ImageItem.Image.ContentUri;
                                _logger.Warn(ex, "Error downloading image file '{FormUrl}'.", item.ImageItem.Image.ContentUri);
                            }

                            htmlWriter.Write(@"<div class=""form-question""><div class=""form-question-header""><div style=""max-width: 100%;min-width: 0%;position: relative;"">{0}</div></div>", WebUtility.HtmlEncode(item.Title));
                            htmlWriter.Write($@"<div><img src=""{WebUtility.HtmlEncode(fileName)}"" alt=""{WebUtility.HtmlEncode(item.ImageItem.Image.AltText)}"" style=""max-width: 100%; border: none; width:{item.ImageItem.Image.Properties.Width}px""></div>");
                            htmlWriter.Write("</div>");
                        }
                        else if (item.VideoItem != null)
                        {
                            htmlWriter.Write(@"<div class=""form-question""><div class=""form-question-header""><div style=""max-width: 100%;min-width: 0%;position: relative;"">{0}</div></div>", WebUtility.HtmlEncode(item.Title));
                            string youTubeUri = item.VideoItem.Video.YoutubeUri;
                            // A watch-style URI is turned into an embed address. Everything after
                            // the first "?v=" is taken as the video part and put into the embed
                            // path with "?rel=0" added, so a URI ending in "?v=abc" gives an embed
                            // path ending in "abc?rel=0". A URI without "?v=" is used unchanged.
                            if (youTubeUri.Contains("?v="))
                            {
                                youTubeUri = youTubeUri.Substring(youTubeUri.IndexOf("?v=", StringComparison.Ordinal) + 3);
                                youTubeUri = "https://youtube.com/embed/" + youTubeUri + "?rel=0";
                            }

                            htmlWriter.Write($@"<iframe src=""{WebUtility.HtmlEncode(youTubeUri)}"" style=""border: none;max-width: 100%;width: {item.VideoItem.Video.Properties.Width}px""></iframe>");
                            htmlWriter.Write("</div>");
                        }
                        else if (item.PageBreakItem != null)
                        {
                            // A page break becomes a section header bar with a description box
                            // under it. It opens no container, so nothing needs closing here.
                            htmlWriter.Write(@"<div class=""form-section-header"">" + WebUtility.HtmlEncode(item.Title) + "</div>");
                            htmlWriter.Write(@"<div class=""form-section-description"">" + WebUtility.HtmlEncode(item.Description) + "</div>");
                        }
                        // Flushing after each item passes the buffered HTML down to the backing
                        // stream as the loop goes on.
                        htmlWriter.Flush();
                    }
                }
                htmlWriter.Write("</div></div></form></div></body></html>");
                // This final flush makes sure every buffered character reaches htmlOutputStream
                // before that stream is added to the zip.
                htmlWriter.Flush();

                // Both entry names come from the document title, giving "<title>.html" and
                // "<title> (Responses).csv".
                var htmlFileName = documentName + ".html";
                ZipUtils.AddStreamToZipFile(zipOutputStream, htmlFileName, htmlOutputStream, 5, false);

                // The CSV is written only after the item loop, because its columns come from the
                // title map that the loop filled in.
                DumpCsv(listFormResponsesResponse, csvWriter, questionTitleByQuestionId);
                var csvFileName = documentName + " (Responses).csv";
                ZipUtils.AddStreamToZipFile(zipOutputStream, csvFileName, csvOutputStream, 5, false);
            }

            // Rewinding here lets the caller, or the hash step in the other overload, read the
            // archive from its start.
            fileStream.Seek(0, SeekOrigin.Begin);
            return fileStream;
        }
    }

    /// <summary>
    /// Builds only the response CSV for a form, with the same argument checks, fetching and logging
    /// as the archive export. Unlike that path, the hash is read straight from the CSV stream, with
    /// no extra copy. document.OriginalLocation is also replaced with the companion id worked out
    /// from its current value, so the two lines setting document fields change the caller's object.
    /// </summary>
    public static Stream ExportFormResponses(Configuration configuration, InternalDocument document, string userEmail, string formId)
    {
        Common.ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        Common.ThrowIf.Argument.IsNull(document, nameof(document));
        Common.ThrowIf.Argument.IsEmpty(userEmail, nameof(userEmail));
        Common.ThrowIf.Argument.IsEmpty(formId, nameof(formId));
        _logger.Trace("Start getting responses for form '{FormId}' for user {User}.", formId, userEmail);

        var service = new GoogleServiceFactory(configuration).FormsService(userEmail, true);
        var form = service.Forms.Get(formId).Execute();

        _logger.Trace("Getting responses for form '{FormId}'.", formId);
        var responses = ListResponses(service, formId);
        _logger.Trace("{ResponseCount} responses returned for form '{FormId}'.", responses.Responses?.Count ?? 0, formId);
        var fileStream = CreateResponsesStream(configuration, form, responses);
        document.DestinationContentHash = fileStream.GetDestinationHash(HashConversion.None);
        document.OriginalLocation = GoogleFormResponsesHelper.GetCompanionId(document.OriginalLocation);
        return fileStream;
    }

    /// <summary>
    /// Every result page is fetched, so all responses end up in the sheet.
    /// </summary>
    private static ListFormResponsesResponse ListResponses(FormsService service, string formId)
    {
        // The first Execute fills the result object, and each later page is added onto its
        // Responses list. A page with no responses adds nothing, and the list stays null until
        // some page has responses.
        var responsesRequest = service.Forms.Responses.List(formId);
        var responses = responsesRequest.Execute();
        while (!string.IsNullOrEmpty(responses.NextPageToken))
        {
            // The same request object is reused, and only its page token changes, so each call
            // fetches the next page of the same form.
            responsesRequest.PageToken = responses.NextPageToken;
            var page = responsesRequest.Execute();
            if (page.Responses != null)
            {
                responses.Responses = (responses.Responses ?? new List<FormResponse>()).Concat(page.Responses).ToList();
            }
            // Copying the page's token back into the result is what ends the loop. When the last
            // page returns no token, the loop exits, and the returned object's token is empty.
            responses.NextPageToken = page.NextPageToken;
        }
        return responses;
    }

    /// <summary>
    /// Builds the question-title map in the same item order and with the same title rules as the
    /// archive export. The CSV columns therefore match those in the archive. Images, text, video
    /// and page-break items are skipped because they hold no answers. The writer is left open so
    /// the returned stream stays usable.
    /// </summary>
    private static ResettableCryptoStream CreateResponsesStream(Configuration configuration, Form form, ListFormResponsesResponse listFormResponsesResponse)
    {
        Common.ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        Common.ThrowIf.Argument.IsNull(form, nameof(form));
        Common.ThrowIf.Argument.IsNull(listFormResponsesResponse, nameof(listFormResponsesResponse));

        var documentName = form.Info.DocumentTitle;
        var questionTitleByQuestionId = new Dictionary<string, string>();
        var fileStream = new ResettableCryptoStream(configuration.StorageContext.GetTempFolder(configuration.ApplicationName) + Guid.NewGuid(),
            FileHashType.MD5, FileHashType.MD5, BackingFileOperation.DeleteOnDispose);

        var csvWriter = new StreamWriter(fileStream);
        _logger.Trace("Getting question titles for form '{FormName}'.", documentName);
        if (form.Items != null)
        {
            foreach (var item in form.Items)
            {
                if (item.QuestionItem != null)
                {
                    // Dictionary.Add throws on a repeated question id here, as it does in the
                    // archive path.
                    questionTitleByQuestionId.Add(item.QuestionItem.Question.QuestionId, item.Title);
                }
                else if (item.QuestionGroupItem != null)
                {
                    foreach (var question in item.QuestionGroupItem.Questions)
                    {
                        questionTitleByQuestionId.Add(question.QuestionId, item.Title + " [" + question.RowQuestion.Title + "]");
                    }
                }
            }
        }
        DumpCsv(listFormResponsesResponse, csvWriter, questionTitleByQuestionId);
        return fileStream;
    }

    /// <summary>
    /// Writes three fixed columns and then one column per entry of the title map. A response only
    /// fills the cells for questions found in its Answers. A missing answer, or an answer with
    /// neither text nor file answers, leaves an empty cell between commas.
    /// </summary>
    private static void DumpCsv(ListFormResponsesResponse listFormResponsesResponse, StreamWriter writer, Dictionary<string, string> questionTitleByQuestionId)
    {
        // Header titles are written quoted, in the insertion order of the dictionary, which is
        // also the order used for every row below.
        writer.Write("CreateTime,LastSubmittedTime,Email");
        foreach (var title in questionTitleByQuestionId.Values)
        {
            // Any quote inside a title is doubled, as CSV quoting requires, and a null title
            // becomes an empty quoted cell.
            writer.Write(",\"" + (title ?? string.Empty).Replace("\"", "\"\"") + "\"");
        }

        writer.WriteLine("");
        if (listFormResponsesResponse.Responses != null)
        {
            foreach (var response in listFormResponsesResponse.Responses)
            {
                // Only process if we have content
                if (response != null)
                {
                    // Times are written in UTC with the "u" format, the universal sortable pattern
                    // that ends in Z.
                    if (response.CreateTimeDateTimeOffset != null) writer.Write(response.CreateTimeDateTimeOffset.Value.UtcDateTime.ToString("u") + ",");
                    if (response.LastSubmittedTimeDateTimeOffset != null) writer.Write(response.LastSubmittedTimeDateTimeOffset.Value.UtcDateTime.ToString("u") + ",");
                    // The email is written quoted, like the header titles, and ends the three fixed
                    // columns of the header.
                    writer.Write("\"" + (response.RespondentEmail ?? string.Empty).Replace("\"", "\"\"") + "\"");
                    // A Dictionary enumerates its Keys in the same order as its Values, so each
                    // answer cell here falls under the header written for the same question.
                    foreach (var questionId in questionTitleByQuestionId.Keys)
                    {
                        writer.Write(",");
                        if (response.Answers != null && response.Answers.ContainsKey(questionId))
                        {
                            if (response.Answers[questionId].TextAnswers != null)
                            {
                                var sb = new StringBuilder();
                                // Several text answers are joined with ", " and inner quotes are
                                // doubled. The whole cell is then quoted once, so the answers a
                                // and b"c give "a, b""c" in the cell.
                                foreach (var answer in response.Answers[questionId].TextAnswers.Answers)
                                {
                                    if (!string.IsNullOrEmpty(sb.ToString()))
                                    {
                                        sb.Append(", ");
                                    }

                                    sb.Append(answer.Value.Replace("\"", "\"\""));
                                }

                                // The quotes are added only when something was appended. A
                                // question with no answer values leaves the cell empty rather than
                                // writing "".
                                if (!string.IsNullOrEmpty(sb.ToString()))
                                {
                                    sb = new StringBuilder("\"" + sb + "\"");
                                }
                                writer.Write(sb);
                            }
                            else if (response.Answers[questionId].FileUploadAnswers != null)
                            {
                                var sb = new StringBuilder();
                                // File upload answers are written the same way as text answers,
                                // but using each uploaded file's name.
                                foreach (var answer in response.Answers[questionId].FileUploadAnswers.Answers)
                                {
                                    if (!string.IsNullOrEmpty(sb.ToString()))
                                    {
                                        sb.Append(", ");
                                    }

                                    sb.Append(answer.FileName.Replace("\"", "\"\""));
                                }

                                if (!string.IsNullOrEmpty(sb.ToString()))
                                {
                                    sb = new StringBuilder("\"" + sb + "\"");
                                }
                                writer.Write(sb);
                            }
                        }
                    }

                    writer.WriteLine("");
                    // Each response line is flushed as soon as it is finished, so the backing
                    // stream keeps up with the writer row by row.
                    writer.Flush();
                }
            }
        }
        // This last flush covers the case where there are no responses, so the header row still
        // reaches the stream.
        writer.Flush();
    }

    /// <summary>
    /// Works out the content hash by copying the input, from its current position, into a new
    /// temp-file hashing stream built with the same hash types as the archive stream. The hash is
    /// read before the using block ends, because disposing that stream deletes its temp file. The
    /// input is left at its end, so the caller must rewind it before using it again.
    /// </summary>
    private static string GetDestinationContentHash(Configuration configuration, Stream inputStream, string documentId)
    {
        var tempFolder = configuration.StorageContext.GetTempFolder(configuration.ApplicationName);
        var tempFile = tempFolder + Guid.NewGuid();
        string contentHash = string.Empty;
        using (var resettableCryptoStream = new ResettableCryptoStream(tempFile, FileHashType.MD5, FileHashUtils.GetImportType(configuration), BackingFileOperation.DeleteOnDispose))
        {
            inputStream.CopyTo(resettableCryptoStream);
            contentHash = resettableCryptoStream.GetDestinationHash(HashConversion.None);
        }

        _logger.Trace("Destination content hash for {DocumentId} is {DestinationContentHash}", documentId, contentHash);
        return contentHash;
    }
}
