using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Google.LinkParser;

/// <summary>
/// A rewritten cell value along with the per-span replacement records that produced
/// it. Call <see cref="Reanchor"/> to translate an index in the original value to the
/// matching index in the new value.
/// </summary>
public sealed class CellTextRewrite
{
    private readonly IReadOnlyList<CellTextSpanReplacement> _spans;

    internal CellTextRewrite(string newValue, IReadOnlyList<CellTextSpanReplacement> spans)
    {
        NewValue = newValue;
        _spans = spans;
    }

    /// <summary>The cell value with every span replaced.</summary>
    public string NewValue { get; }

    /// <summary>
    /// Translate an old character index to its new (post-rewrite) index.
    /// Spans that ended before <paramref name="oldIndex"/> contribute their
    /// <c>(NewText.Length - Length)</c> delta; a span that strictly contains
    /// <paramref name="oldIndex"/> clamps to the end of its replaced region (a caller
    /// pointing inside a rewritten link is nudged to land just past it).
    /// </summary>
    public int Reanchor(int oldIndex)
    {
        int delta = 0;
        // Assumes spans are sorted by Start and do not overlap; the early break relies on that
        // order.
        foreach (CellTextSpanReplacement replacement in _spans)
        {
            // Example: Start 5, Length 10 gives spanEnd 15, so index 15 is the first position
            // after the span.
            int spanEnd = replacement.Start + replacement.Length;
            // An index equal to spanEnd counts as after the span and takes the full delta.
            if (oldIndex >= spanEnd)
            {
                // Entirely before us — shift by the absolute length delta.
                delta += replacement.NewText.Length - replacement.Length;
            }
            else if (oldIndex <= replacement.Start)
            {
                // Entirely after us — copy-through prefix unchanged.
                break;
            }
            else
            {
                // Strict containment — clamp to end of new text so the caller lands
                // just past the rewritten link rather than mid-span.
                return replacement.Start + delta + replacement.NewText.Length;
            }
        }
        return oldIndex + delta;
    }
}

/// <summary>One in-place span replacement.</summary>
public readonly record struct CellTextSpanReplacement(int Start, int Length, string NewText);
