/*
 * Maps a category name to a ColoredCategory, taking its colour index from the mailbox's master
 * category list.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Models;

namespace MelveVia.Migrate.Migration.Microsoft.Helpers;

public static class CalendarCategoryColorResolver
{
    /// <summary>
    /// Calendar events may contain category names AND source-colour suggestions...
    /// </summary>
    public static ColoredCategory Resolve(string categoryName, IReadOnlyDictionary<string, MsGraphOutlookCategory> masterCategories, bool masterCategoriesLoaded)
    {
        if (!masterCategoriesLoaded)
        {
            // When the master list has not been loaded, every name gets -2.
            return new ColoredCategory { Name = categoryName, ColorIndex = -2 };
        }

        if (masterCategories != null
            && !string.IsNullOrEmpty(categoryName)
            && masterCategories.TryGetValue(categoryName, out var matching)
            && matching != null)
        {
            // A master entry with CategoryColor.None also gets -2; any other colour gets its
            // enum's integer value.
            return new ColoredCategory { Name = categoryName, ColorIndex = matching.Color == CategoryColor.None ? -2 : (int)matching.Color };
        }

        // A null map, an empty name or an unknown name leaves ColorIndex at its default.
        return new ColoredCategory { Name = categoryName };
    }
}
