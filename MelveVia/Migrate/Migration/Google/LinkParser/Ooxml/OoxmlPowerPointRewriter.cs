/*
 * Rewrites Google links in a PPTX package opened for editing on the caller's stream. Each slide
 * gets its hyperlink and external relationship targets and its a:t text rewritten, and its notes
 * slide gets hyperlinks and text. Layouts and masters reached from slides are gathered into sets
 * and processed afterwards, so a layout or master shared by many slides is rewritten once. All
 * changes go into one LinkUpdateResult, and the package is saved at the end.
 */
using MelveVia.Migrate.Common;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Packaging;

namespace MelveVia.Migrate.Migration.Google.LinkParser.Ooxml;

/// <summary>
/// Rewrites Google URLs inside a PPTX presentation: hyperlink relationship targets on slide, notes,
/// layout, and master parts, external relationship targets on slides, and a:t text runs on slides,
/// notes slides, layouts, and masters.
/// </summary>
public sealed class OoxmlPowerPointRewriter
{
    private readonly ILinkMappingProvider provider;
    private readonly ILinkUrlScanner scanner;

    public OoxmlPowerPointRewriter(ILinkUrlScanner scanner, ILinkMappingProvider provider)
    {
        ThrowIf.Argument.IsNull(scanner);
        ThrowIf.Argument.IsNull(provider);
        this.scanner = scanner;
        this.provider = provider;
    }

    /// <summary>Rewrites URLs in the presentation stream in place and saves.</summary>
    public LinkUpdateResult Process(Stream documentStream)
    {
        return ProcessCore(documentStream);
    }

    private LinkUpdateResult ProcessCore(Stream documentStream)
    {
        ThrowIf.Argument.IsNull(documentStream);
        var result = new LinkUpdateResult();

        // A package without a presentation part returns an empty result and is not saved.
        using var presentation = PresentationDocument.Open(documentStream, true);
        var presentationPart = presentation.PresentationPart;
        if (presentationPart is null)
        {
            return result;
        }

        // Only layouts used by some slide, and the masters of those layouts, are collected, so a
        // layout that no slide references is left untouched.
        var layouts = new HashSet<SlideLayoutPart>();
        var masters = new HashSet<SlideMasterPart>();

        foreach (var slidePart in presentationPart.SlideParts)
        {
            OoxmlRewriteHelpers.RewriteHyperlinkRelationships(slidePart, scanner, provider, result);
            OoxmlRewriteHelpers.RewriteExternalRelationships(slidePart, scanner, provider, result);
            if (slidePart.Slide is not null)
            {
                RewriteSlideTexts(slidePart.Slide.Descendants<Text>(), result);
            }

            // Notes slides get their hyperlink relationships and text rewritten, but not their
            // external relationships.
            if (slidePart.NotesSlidePart?.NotesSlide is not null)
            {
                OoxmlRewriteHelpers.RewriteHyperlinkRelationships(slidePart.NotesSlidePart, scanner, provider, result);
                RewriteSlideTexts(slidePart.NotesSlidePart.NotesSlide.Descendants<Text>(), result);
            }

            if (slidePart.SlideLayoutPart is not null)
            {
                layouts.Add(slidePart.SlideLayoutPart);
                if (slidePart.SlideLayoutPart.SlideMasterPart is not null)
                {
                    masters.Add(slidePart.SlideLayoutPart.SlideMasterPart);
                }
            }
        }

        foreach (var layoutPart in layouts)
        {
            OoxmlRewriteHelpers.RewriteHyperlinkRelationships(layoutPart, scanner, provider, result);
            if (layoutPart.SlideLayout is not null)
            {
                RewriteSlideTexts(layoutPart.SlideLayout.Descendants<Text>(), result);
            }
        }

        foreach (var masterPart in masters)
        {
            OoxmlRewriteHelpers.RewriteHyperlinkRelationships(masterPart, scanner, provider, result);
            if (masterPart.SlideMaster is not null)
            {
                RewriteSlideTexts(masterPart.SlideMaster.Descendants<Text>(), result);
            }
        }

        presentation.Save();
        return result;
    }

    /// <summary>
    /// Text here is the DrawingML a:t element. Each element's Text is read and written back through
    /// the shared helper, using this instance's scanner and provider.
    /// </summary>
    private void RewriteSlideTexts(IEnumerable<Text> texts, LinkUpdateResult result)
    {
        OoxmlRewriteHelpers.RewriteTextElements(texts, text => text.Text, (text, value) => text.Text = value, scanner, provider, result);
    }
}
