using MelveVia.Migrate.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MelveVia.Migrate.Migration.Google.LinkParser;

/// <summary>
/// Pure string rewriter for Sheets cell values. Replaces one or more non-overlapping character
/// spans within a cell's current plain-text value, preserving all text outside those spans.
/// </summary>
public static class SheetsCellTextRewriter
{
  /// <summary>
  /// Applies span replacements (sorted by start position) to a value, one left-to-right pass.
  /// </summary>
  public static CellTextRewrite Apply(string oldValue, IReadOnlyList<CellTextSpanReplacement> replacements)
  {
    ThrowIf.Argument.IsNull(oldValue, nameof(oldValue));
    ThrowIf.Argument.IsNull(replacements, nameof(replacements));

    // Replacements are sorted by start so the overlap check and the copy pass can both run in a
    // single left-to-right sweep.
    List<CellTextSpanReplacement> ordered = replacements.OrderBy(r => r.Start).ToList();

    int previousEnd = 0;
    foreach (CellTextSpanReplacement replacement in ordered)
    {
      if (replacement.NewText is null)
      {
        throw new ArgumentException("A span replacement's NewText must not be null.", nameof(replacements));
      }

      // Zero-length spans, meaning inserts, are allowed. Two spans touching at the same offset are
      // not treated as overlapping.
      if (replacement.Start < previousEnd)
      {
        throw new ArgumentException($"Span replacements overlap at offset {replacement.Start}.", nameof(replacements));
      }

      // A negative start is not rejected here, so a span that starts before zero would fail inside
      // StringBuilder.Append instead.
      if (replacement.Length < 0 || replacement.Start + replacement.Length > oldValue.Length)
      {
        throw new ArgumentException(
          $"Span [{replacement.Start}, {replacement.Start + replacement.Length}) lies outside the value (length {oldValue.Length}).",
          nameof(replacements));
      }

      // Everything is validated before building, so invalid input throws without any partial
      // output.
      previousEnd = replacement.Start + replacement.Length;
    }

    var builder = new StringBuilder(oldValue.Length);
    int cursor = 0;
    foreach (CellTextSpanReplacement replacement in ordered)
    {
      builder.Append(oldValue, cursor, replacement.Start - cursor);
      builder.Append(replacement.NewText);
      cursor = replacement.Start + replacement.Length;
    }

    builder.Append(oldValue, cursor, oldValue.Length - cursor);
    return new CellTextRewrite(builder.ToString(), ordered);
  }

  /// <summary>
  /// Locates the changed region between two strings by trimming their common prefix and suffix.
  /// </summary>
  public static (int start, int oldLength, int newLength) FindChangedSpan(string oldText, string newText)
  {
    ThrowIf.Argument.IsNull(oldText, nameof(oldText));
    ThrowIf.Argument.IsNull(newText, nameof(newText));

    int prefix = 0;
    while (prefix < oldText.Length && prefix < newText.Length && oldText[prefix] == newText[prefix])
    {
      prefix++;
    }

    // The suffix is limited to the characters after the prefix, so the prefix and suffix never
    // overlap. For example, "aXa" and "aYa" give start 1, old length 1 and new length 1; "aa" and
    // "aaa" give start 2, old length 0 and new length 1.
    int suffix = 0;
    while (suffix < oldText.Length - prefix && suffix < newText.Length - prefix
           && oldText[oldText.Length - 1 - suffix] == newText[newText.Length - 1 - suffix])
    {
      suffix++;
    }

    return (prefix, oldText.Length - prefix - suffix, newText.Length - prefix - suffix);
  }
}
