using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MelveVia.Migrate.Migration.Google.LinkParser.Ooxml;

/// <summary>
/// Shared helpers for rewriting URLs across OOXML document parts. Every operation accumulates
/// counters and per-item entries into the caller-supplied <see cref="LinkUpdateResult"/>.
/// </summary>
public static class OoxmlRewriteHelpers
{
  /// <summary>
  /// Matches a whole-formula HYPERLINK call with a URL and a label, with or without the leading
  /// '='. Group 1 is the URL and must be non-empty; group 2 is the label and may be empty. Anything
  /// else in the formula, such as concatenation or cell references, fails the match.
  /// </summary>
  private static readonly Regex FormulaWithHyperlinkExpression = new Regex(
    @"^=?HYPERLINK\s*\(\s*""([^""]+)""\s*,\s*""([^""]*)""\s*\)$",
    RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

  /// <summary>
  /// Matches the one-argument HYPERLINK form. It is tried only after the two-argument pattern
  /// fails, and its group 1 is also the URL.
  /// </summary>
  private static readonly Regex FormulaPlainHyperlinkExpression = new Regex(
    @"^=?HYPERLINK\s*\(\s*""([^""]+)""\s*\)$",
    RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

  /// <summary>
  /// Rewrites external URLs that live in relationship tables exposed by a document part. The
  /// operation supports main documents, headers, footers, and auxiliary parts. Each matching URL
  /// is replaced in place with a new destination link while preserving the relationship identifier.
  /// </summary>
  /// <param name="part">OpenXML part container holding the hyperlink relationships.</param>
  /// <param name="scanner">Scanner that locates Google Drive URLs.</param>
  /// <param name="provider">Mapping provider supplying replacement destinations.</param>
  /// <param name="result">Result accumulator receiving replacement metadata.</param>
  public static void RewriteHyperlinkRelationships(
    OpenXmlPartContainer part,
    ILinkUrlScanner scanner,
    ILinkMappingProvider provider,
    LinkUpdateResult result)
  {
    ThrowIf.Argument.IsNull(part, nameof(part));
    ThrowIf.Argument.IsNull(scanner, nameof(scanner));
    ThrowIf.Argument.IsNull(provider, nameof(provider));
    ThrowIf.Argument.IsNull(result, nameof(result));

    // The relationships are copied to a list because a rewrite removes the current
    // relationship and adds a new one, which would invalidate an enumerating foreach.
    foreach (var hyperlinkRelationship in part.HyperlinkRelationships.ToList())
    {
      string? originalUri = hyperlinkRelationship.Uri?.ToString();

      // URLs the scanner does not recognise still count toward TotalLinksScanned, but they are not
      // de-duplicated by key.
      if (!scanner.TryExtractSourceKey(originalUri, out string sourceKey))
      {
        result.TotalLinksScanned++;
        continue;
      }

      // Counters are kept per source key across every part and helper sharing this result. A
      // document linked from several places counts once, but every occurrence is still rewritten.
      bool alreadyCounted = result.WasAlreadyCounted(sourceKey);
      if (!alreadyCounted)
      {
        result.TotalLinksScanned++;
        result.GoogleDriveLinksFound++;
      }

      if (!provider.TryGetMapping(sourceKey, out DocumentMappingEntry? mapping))
      {
        if (!alreadyCounted)
        {
          // If no mapping exists, the key may already be a destination ID from an earlier pass.
          // That case is recorded as already replaced rather than unmapped.
          if (provider.IsDestinationId(sourceKey))
          {
            result.RecordAlreadyReplaced(sourceKey);
          }
          else
          {
            result.RecordUnmapped(sourceKey);
          }
          result.MarkCounted(sourceKey);
        }
        continue;
      }

      string replacement = scanner.BuildDestinationUrl(originalUri, sourceKey, mapping!.DestinationId);
      // When the built URL equals the original, the relationship is left as it is. The key is
      // still marked so later occurrences skip the counters.
      if (string.Equals(replacement, originalUri, StringComparison.Ordinal))
      {
        if (!alreadyCounted)
        {
          result.MarkCounted(sourceKey);
        }
        continue;
      }

      // The original ID is captured before deletion and reused for the new relationship. Body
      // elements refer to the hyperlink by this r:id, so a new ID would orphan them.
      string relationshipId = hyperlinkRelationship.Id;

      part.DeleteReferenceRelationship(hyperlinkRelationship);
      // The relationship is added as external because hyperlink targets here are absolute URLs.
      part.AddHyperlinkRelationship(new Uri(replacement), true, relationshipId);

      if (!alreadyCounted)
      {
        result.MappingsMatched++;
        result.RecordReplacement(mapping!.MimeType);
        result.MarkCounted(sourceKey);
      }
    }
  }

  /// <summary>
  /// Rewrites URLs embedded inside a string value by preserving the surrounding characters. The
  /// helper locates Google Drive URLs within the supplied text using the scanner, looks them up
  /// in the provider, and substitutes each match with its replacement URL without disturbing
  /// trailing characters captured with the raw match.
  /// </summary>
  /// <param name="text">Candidate text value that may contain one or more URLs.</param>
  /// <param name="scanner">Scanner that locates and optionally parses URLs inside the text.</param>
  /// <param name="provider">Mapping provider supplying destinations for source document IDs.</param>
  /// <param name="result">Result accumulator receiving replacement metadata.</param>
  /// <returns>
  /// The rewritten string when at least one replacement occurred; otherwise, <c>null</c>.
  /// </returns>
  public static string? TryRewriteText(
    string? text,
    ILinkUrlScanner scanner,
    ILinkMappingProvider provider,
    LinkUpdateResult result)
  {
    ThrowIf.Argument.IsNull(scanner, nameof(scanner));
    ThrowIf.Argument.IsNull(provider, nameof(provider));
    ThrowIf.Argument.IsNull(result, nameof(result));

    if (string.IsNullOrEmpty(text))
    {
      return null;
    }

    if (!scanner.ContainsSourceUrl(text))
    {
      return null;
    }

    System.Text.StringBuilder? sanitized = null;
    int copyStart = 0;

    // Matches are consumed left to right. copyStart marks the end of the last replaced span so
    // that each IndexOf search continues after it.
    foreach (UrlMatch match in scanner.EnumerateMatches(text!))
    {
      if (string.IsNullOrEmpty(match.SourceKey))
      {
        result.TotalLinksScanned++;
        continue;
      }

      string sourceKey = match.SourceKey!;
      bool alreadyCounted = result.WasAlreadyCounted(sourceKey);
      if (!alreadyCounted)
      {
        result.TotalLinksScanned++;
        result.GoogleDriveLinksFound++;
      }

      // The raw match is searched for from copyStart, so repeated identical URLs are paired with
      // successive occurrences. If it is not found, the link is still classified for counting but
      // the text is left unchanged.
      int rawIndex = text!.IndexOf(match.RawMatch, copyStart, StringComparison.Ordinal);
      if (rawIndex < 0)
      {
        if (!alreadyCounted)
        {
          // Here a mapped key is only marked, not counted as a replacement, because no text was
          // changed for it.
          if (!provider.TryGetMapping(sourceKey, out _))
          {
            if (provider.IsDestinationId(sourceKey))
            {
              result.RecordAlreadyReplaced(sourceKey);
            }
            else
            {
              result.RecordUnmapped(sourceKey);
            }
          }
          result.MarkCounted(sourceKey);
        }
        continue;
      }

      if (!provider.TryGetMapping(sourceKey, out DocumentMappingEntry? mapping))
      {
        if (!alreadyCounted)
        {
          if (provider.IsDestinationId(sourceKey))
          {
            result.RecordAlreadyReplaced(sourceKey);
          }
          else
          {
            result.RecordUnmapped(sourceKey);
          }
          result.MarkCounted(sourceKey);
        }
        continue;
      }

      string replacement = scanner.BuildDestinationUrl(match.TrimmedUrl, sourceKey, mapping!.DestinationId);
      // The comparison uses TrimmedUrl, not RawMatch, because the trailing characters in the raw
      // match are not part of the URL.
      if (string.Equals(replacement, match.TrimmedUrl, StringComparison.Ordinal))
      {
        if (!alreadyCounted)
        {
          result.MarkCounted(sourceKey);
        }
        continue;
      }

      // Characters the scanner trimmed off the raw match are appended again after the new URL. For
      // example, with a raw "…/view)." and a trimmed "…/view", ")." follows the replacement.
      string suffix = match.RawMatch.Length - match.TrimmedUrl.Length > 0
        ? replacement + match.RawMatch.Substring(match.TrimmedUrl.Length)
        : replacement;

      // The builder is created lazily, so text with no changed URL allocates nothing and the
      // method returns null.
      if (sanitized == null)
      {
        sanitized = new System.Text.StringBuilder(text!.Length);
      }

      sanitized.Append(text, copyStart, rawIndex - copyStart);
      sanitized.Append(suffix);
      copyStart = rawIndex + match.RawMatch.Length;

      if (!alreadyCounted)
      {
        result.MappingsMatched++;
        result.RecordReplacement(mapping!.MimeType);
        result.MarkCounted(sourceKey);
      }
    }

    if (sanitized == null)
    {
      return null;
    }

    // Copies the unchanged tail after the last replaced span.
    sanitized.Append(text, copyStart, text!.Length - copyStart);
    return sanitized.ToString();
  }

  /// <summary>
  /// Rewrites external relationships that do not represent hyperlinks but still embed URLs, for
  /// example image sources or routed IRIs. This guarantees comprehensive link substitution in
  /// documents that contain indirect references to Google Drive resources.
  /// </summary>
  /// <param name="part">OpenXML part container that owns the external relationships.</param>
  /// <param name="scanner">Scanner that locates Google Drive URLs.</param>
  /// <param name="provider">Mapping provider supplying replacement destinations.</param>
  /// <param name="result">Result accumulator receiving replacement metadata.</param>
  public static void RewriteExternalRelationships(
    OpenXmlPartContainer part,
    ILinkUrlScanner scanner,
    ILinkMappingProvider provider,
    LinkUpdateResult result)
  {
    ThrowIf.Argument.IsNull(part, nameof(part));
    ThrowIf.Argument.IsNull(scanner, nameof(scanner));
    ThrowIf.Argument.IsNull(provider, nameof(provider));
    ThrowIf.Argument.IsNull(result, nameof(result));

    // Copies to a list because each rewrite deletes and re-adds a relationship while iterating.
    foreach (ExternalRelationship relationship in part.ExternalRelationships.ToList())
    {
      string? originalUri = relationship.Uri?.ToString();

      if (!scanner.TryExtractSourceKey(originalUri, out string sourceKey))
      {
        result.TotalLinksScanned++;
        continue;
      }

      bool alreadyCounted = result.WasAlreadyCounted(sourceKey);
      if (!alreadyCounted)
      {
        result.TotalLinksScanned++;
        result.GoogleDriveLinksFound++;
      }

      if (!provider.TryGetMapping(sourceKey, out DocumentMappingEntry mapping))
      {
        if (!alreadyCounted)
        {
          if (provider.IsDestinationId(sourceKey))
          {
            result.RecordAlreadyReplaced(sourceKey);
          }
          else
          {
            result.RecordUnmapped(sourceKey);
          }
          result.MarkCounted(sourceKey);
        }
        continue;
      }

      string replacement = scanner.BuildDestinationUrl(originalUri, sourceKey, mapping.DestinationId);
      if (string.Equals(replacement, originalUri, StringComparison.Ordinal))
      {
        if (!alreadyCounted)
        {
          result.MarkCounted(sourceKey);
        }
        continue;
      }

      string relationshipId = relationship.Id;
      // The relationship type is kept so the re-added relationship plays the same role, such as an
      // image or an OLE link.
      string relationshipType = relationship.RelationshipType;

      part.DeleteReferenceRelationship(relationship);
      part.AddExternalRelationship(relationshipType, new Uri(replacement), relationshipId);

      if (!alreadyCounted)
      {
        result.MappingsMatched++;
        result.RecordReplacement(mapping.MimeType);
        result.MarkCounted(sourceKey);
      }
    }
  }

  /// <summary>
  /// Rewrites URLs within a collection of OpenXML text elements supplied by the caller through
  /// selector and setter delegates, keeping this helper independent of any concrete element
  /// subclass (e.g. <see cref="DocumentFormat.OpenXml.Wordprocessing.Text"/>). Each element
  /// containing a replaceable Google Drive URL has its text replaced in place via the setter.
  /// </summary>
  /// <typeparam name="TElement">The concrete OpenXML element type being enumerated.</typeparam>
  /// <param name="textElements">Collection of text-bearing elements to scan.</param>
  /// <param name="getText">Delegate returning an element's current text value.</param>
  /// <param name="setText">Delegate assigning a replacement text value onto an element.</param>
  /// <param name="scanner">Scanner that locates Google Drive URLs.</param>
  /// <param name="provider">Mapping provider supplying replacement destinations.</param>
  /// <param name="result">Result accumulator receiving replacement metadata.</param>
  public static void RewriteTextElements<TElement>(
    IEnumerable<TElement> textElements,
    Func<TElement, string> getText,
    Action<TElement, string> setText,
    ILinkUrlScanner scanner,
    ILinkMappingProvider provider,
    LinkUpdateResult result)
      where TElement : OpenXmlElement
  {
    ThrowIf.Argument.IsNull(textElements, nameof(textElements));
    ThrowIf.Argument.IsNull(getText, nameof(getText));
    ThrowIf.Argument.IsNull(setText, nameof(setText));
    ThrowIf.Argument.IsNull(scanner, nameof(scanner));
    ThrowIf.Argument.IsNull(provider, nameof(provider));
    ThrowIf.Argument.IsNull(result, nameof(result));

    foreach (TElement element in textElements)
    {
      // Null elements are skipped rather than passed to the getter delegate.
      if (element is null)
      {
        continue;
      }

      // The text is set only when a replacement happened, which avoids touching elements that have
      // not changed.
      string? replacement = TryRewriteText(getText(element), scanner, provider, result);
      if (replacement is not null)
      {
        setText(element, replacement);
      }
    }
  }

  /// <summary>
  /// Rewrites URLs within a spreadsheet HYPERLINK formula while preserving display text. For
  /// example, <c>=HYPERLINK("https://drive.google.com/file/d/old/view", "Label")
  /// </c> becomes <c>=HYPERLINK("https://.../new/view", "Label")</c>.
  /// </summary>
  /// <param name="formulaText">Formula string (may be null or empty).</param>
  /// <param name="scanner">Scanner that locates Google Drive URLs.</param>
  /// <param name="provider">Mapping provider supplying destinations.</param>
  /// <param name="result">Result accumulator receiving replacement metadata.</param>
  public static string? TryRewriteHyperlinkFormula(
    string? formulaText,
    ILinkUrlScanner scanner,
    ILinkMappingProvider provider,
    LinkUpdateResult result)
  {
    ThrowIf.Argument.IsNull(scanner, nameof(scanner));
    ThrowIf.Argument.IsNull(provider, nameof(provider));
    ThrowIf.Argument.IsNull(result, nameof(result));

    if (string.IsNullOrEmpty(formulaText))
    {
      return null;
    }

    // The two-argument pattern is tried first. The one-argument pattern cannot match a call that
    // has a label, so the order only avoids a second match attempt.
    Match match = FormulaWithHyperlinkExpression.Match(formulaText);
    if (match.Success)
    {
      return TryRewriteFormulaCore(formulaText, match, urlGroup: 1, scanner, provider, result);
    }

    Match plainMatch = FormulaPlainHyperlinkExpression.Match(formulaText);
    if (plainMatch.Success)
    {
      return TryRewriteFormulaCore(formulaText, plainMatch, urlGroup: 1, scanner, provider, result);
    }

    return null;
  }

  /// <summary>
  /// Returns the unchanged formula rather than null once a HYPERLINK pattern has matched, even when
  /// nothing was rewritten. Callers must compare the result to tell whether it changed.
  /// </summary>
  private static string? TryRewriteFormulaCore(
    string formulaText,
    Match match,
    int urlGroup,
    ILinkUrlScanner scanner,
    ILinkMappingProvider provider,
    LinkUpdateResult result)
  {
    Group urlCapture = match.Groups[urlGroup];
    string capturedUrl = urlCapture.Value;

    if (!scanner.TryExtractSourceKey(capturedUrl, out string sourceKey))
    {
      result.TotalLinksScanned++;
      return formulaText;
    }

    bool alreadyCounted = result.WasAlreadyCounted(sourceKey);
    if (!alreadyCounted)
    {
      result.TotalLinksScanned++;
      result.GoogleDriveLinksFound++;
    }

    if (!provider.TryGetMapping(sourceKey, out DocumentMappingEntry? mapping))
    {
      if (!alreadyCounted)
      {
        if (provider.IsDestinationId(sourceKey))
        {
          result.RecordAlreadyReplaced(sourceKey);
        }
        else
        {
          result.RecordUnmapped(sourceKey);
        }
        result.MarkCounted(sourceKey);
      }

      return formulaText;
    }

    string replacement = scanner.BuildDestinationUrl(capturedUrl, sourceKey, mapping!.DestinationId);
    if (string.Equals(replacement, capturedUrl, StringComparison.Ordinal))
    {
      if (!alreadyCounted)
      {
        result.MarkCounted(sourceKey);
      }

      return formulaText;
    }

    // Only the captured URL span is spliced. Text before it, such as '=HYPERLINK("', and text
    // after it, including the label, is kept byte for byte. A replacement containing a double
    // quote would be written unescaped into the formula.
    string rewritten = string.Concat(
      formulaText.AsSpan(0, urlCapture.Index),
      replacement.AsSpan(),
      formulaText.AsSpan(urlCapture.Index + urlCapture.Length));

    if (!alreadyCounted)
    {
      result.MappingsMatched++;
      result.RecordReplacement(mapping!.MimeType);
      result.MarkCounted(sourceKey);
    }

    return rewritten;
  }
}
