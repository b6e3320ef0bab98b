using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google;

/// <summary>
/// Picks the Google event colour of an appointment from its coloured categories: the first category
/// whose colour has a Google counterpart (ColorMapper) gives it.
/// </summary>
public static class GoogleEventColorSelector
{
    public enum ColorOutcome
    {
        /// <summary>No category has a colour with a Google counterpart; the event keeps its calendar's colour.</summary>
        Unchanged,

        Assign
    }

    public readonly record struct ColorSelection(ColorOutcome Outcome, string ColorId);

    /// <summary>
    /// A Graph source marks a category it knows to have no colour with
    /// ColoredCategory.NoColorAssigned and an unknown one with -1; neither maps to a Google colour.
    /// </summary>
    public static ColorSelection Select(IEnumerable<ColoredCategory> categories, bool isMsGraphSource)
    {
        foreach (var category in categories ?? new List<ColoredCategory>())
        {
            string colorId = category == null ? null : ColorMapper.GetGoogleColor(category.ColorIndex);
            if (colorId != null)
            {
                return new ColorSelection(ColorOutcome.Assign, colorId);
            }
        }

        return new ColorSelection(ColorOutcome.Unchanged, null);
    }
}
