/*
 * Converts sticky notes between Exchange objects from the Independentsoft.Exchange library and the
 * migration's InternalNote model, in both directions. On import, a fetched Item or Note is read
 * into a new InternalNote, which gets a composite id, a body split into HTML or plain text, and
 * categories paired with colors from the category manager. On export, ConvertInternalNoteToNote
 * builds a fresh Note, adds an export tag, and stores it in the private _note field of a new
 * NoteConverter. Callers then read that Note through GetNote.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Linq;

internal sealed class NoteConverter : AttachmentCollector
{
    public NoteConverter(string id, int percentExport) : base (id, percentExport)
    {
    }

    private static Logger logger = LogManager.GetLogger("MelveVia.Migration.Migration.ExchangeWS.NoteWrapper");

    private Note _note;

    public Note GetNote()
    {
        return _note;
    }

    public void SetNote(Note value)
    {
        _note = value;
    }

    /// <summary>
    /// Joins the Exchange item id and the folder name with "||", so id "AB12" in folder "Notes"
    /// becomes "AB12||Notes".
    /// </summary>
    public static string FormatItemId(ItemId v, string name)
    {
        return string.Format("{0}||{1}", v.Id, name);
    }

    /// <summary>
    /// Handles a generic Item, so only the fields common to every item are copied; position, size
    /// and color keep InternalNote's defaults.
    /// </summary>
    public static InternalNote ConvertItemToInternalNote(Configuration config, Item v, string noteFolder, ExchangeCategoryManager migUsers)
    {
        InternalNote c = new InternalNote(config, noteFolder);
        // An item without an ItemId gets an empty Id instead of a composite one.
        c.Id = v.ItemId == null ? string.Empty : FormatItemId(v.ItemId, noteFolder);
        c.Subject = v.Subject;
        c.LastModifiedTime = v.LastModifiedTime;
        // The body is split by type: an HTML body fills only BodyHtmlText, any other type fills
        // only BodyPlainText, and a null body leaves both empty, so at most one of the two is
        // non-empty.
        c.BodyHtmlText =
            v.Body != null && v.Body.Type.Equals(BodyType.HTML)
                ? v.Body.Text
                : string.Empty;
        c.BodyPlainText =
            v.Body == null || v.Body.Type.Equals(
                BodyType.HTML)
                ? string.Empty
                : v.Body.Text;

        // Categories are set only when there is both a manager and a category list; otherwise
        // Categories keeps the constructor's value. A name the manager does not know gets
        // ColorIndex -1, and a known name takes the manager's Color.
        if (migUsers != null && v.Categories != null)
        {
            c.Categories =
                v.Categories.Select(
                    x =>
                        !migUsers
                            .GetCategories().ContainsKey(x)
                            ? new ColoredCategory { Name = x, ColorIndex = -1 }
                            : new ColoredCategory
                            {
                                Name = x,
                                ColorIndex = migUsers.GetCategories()[x].Color
                            }).ToList();
        }
        return c;
    }

    /// <summary>
    /// Works like ConvertItemToInternalNote, but also copies the note's window position, size and
    /// color.
    /// </summary>
    public static InternalNote ConvertNoteToInternalNote(
        Configuration config,
        Note v,
        string noteFolder,
        ExchangeCategoryManager migUsers)
    {
        InternalNote c = new InternalNote(config, noteFolder);
        c.Id = v.ItemId == null ? string.Empty : FormatItemId(v.ItemId, noteFolder);
        c.Subject = v.Subject;
        c.TopPos = v.Top;
        c.WidthPos = v.Width;
        c.Height = v.Height;
        c.LeftPos = v.Left;
        // ConvertEnum maps the Exchange note color onto InternalNote.NoteColor.
        c.Color = v.Color.ConvertEnum<global::MelveVia.Migrate.Migration.Core.InternalNote.NoteColor>();
        c.LastModifiedTime = v.LastModifiedTime;
        c.BodyHtmlText =
            v.Body != null && v.Body.Type.Equals(BodyType.HTML)
                ? v.Body.Text
                : string.Empty;
        c.BodyPlainText =
            v.Body == null || v.Body.Type.Equals(
                BodyType.HTML)
                ? string.Empty
                : v.Body.Text;


        if (migUsers != null && v.Categories != null)
        {
            c.Categories =
                v.Categories.Select(
                    x =>
                        !migUsers
                            .GetCategories().ContainsKey(x)
                            ? new ColoredCategory { Name = x, ColorIndex = -1 }
                            : new ColoredCategory
                            {
                                Name = x,
                                ColorIndex = migUsers.GetCategories()[x].Color
                            }).ToList();
        }
        return c;
    }


    public static NoteConverter ConvertInternalNoteToNote(InternalNote v)
    {
        Note n =
            new Note
            {
                Subject = v.Subject,
                Top = v.TopPos,
                Width = v.WidthPos,
                Left = v.LeftPos,
                Height = v.Height,
                Color = v.Color.ConvertEnum<global::Independentsoft.Exchange.NoteColor>()
            };
        // Only category names are written back, so the color indexes are dropped.
        n.Categories.AddAll(v.Categories.Select(x => x.Name));
        // HTML wins over plain text; if both are empty, the note gets no Body.
        if (!string.IsNullOrEmpty(v.BodyHtmlText))
        {
            n.Body = new Independentsoft.Exchange.Body(v.BodyHtmlText, BodyType.HTML);
        }
        else if (!string.IsNullOrEmpty(v.BodyPlainText))
        {
            n.Body = new Independentsoft.Exchange.Body(v.BodyPlainText, BodyType.Text);
        }

        // The Binary_ExportTag extended property holds StringUtil.GetTagOrMd5 of the note's
        // metadata id, so the written note carries the source's identity.
        n.ExtendedProperties.Add(
            new ExtendedProperty(

                new PropertyName("Binary_ExportTag"),
                StringUtil.GetTagOrMd5(v.GetMetadataId())));

        // The wrapper keeps the InternalNote's Id and passes 0 as percentExport.
        return new NoteConverter(v.Id, 0) { _note = n };
    }
}
