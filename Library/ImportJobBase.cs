/*
 * Base for import jobs: holds the configuration and a category manager, and registers item
 * categories with that manager. Subclasses must assign ExportSink before calling AddCategories, or
 * the calls in AddCategories will fail on a null reference.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;

#region class

internal class ImportJobBase
{
    #region members

    /// <summary>
    /// Category manager that AddCategories writes to; it is not set by this constructor, so each
    /// subclass assigns it (NoteExporter does so in its constructor).
    /// </summary>
    protected ExchangeCategoryManager ExportSink;
    protected Configuration Configuration;

    #endregion

    #region constructors

    public ImportJobBase(Configuration configuration)
    {
        Configuration = configuration;
    }

    #endregion

    #region protected methods

    /// <summary>
    /// Either argument may be null and is then skipped. Colored categories that are null or have an
    /// empty name are ignored, but plain names are passed on unchecked, wrapped in a new
    /// ColoredCategory that carries only the name.
    /// </summary>
    protected void AddCategories(List<ColoredCategory> categories, IEnumerable<string> categoryNames)
    {
        if (categories != null)
        {
            foreach (ColoredCategory category in categories)
            {
                if (category != null && !string.IsNullOrEmpty(category.Name))
                {
                    ExportSink.GetOrCreateCategory(category);
                }
            }
        }
        if (categoryNames != null)
        {
            foreach (string name in categoryNames)
            {
                ExportSink.GetOrCreateCategory(new ColoredCategory() { Name = name });
            }
        }
    }

    #endregion
}

#endregion
