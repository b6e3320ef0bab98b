/*
 * Adapts library PST folders to IFolderWrapper, one at a time or as a list; each folder gets a new
 * PstFolderWrapper, and the list keeps the input order.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Pst.Wrappers;
using Independentsoft.Pst;

internal static class PstFolderExtensions
{
    internal static IFolderWrapper AsWrapper(this Folder folder)
    {
        return new PstFolderWrapper(folder);
    }

    internal static IList<IFolderWrapper> AsWrappers(this IList<Folder> folders)
    {
        var wrappers = new List<IFolderWrapper>(folders.Count);
        foreach (var folder in folders)
        {
            wrappers.Add(new PstFolderWrapper(folder));
        }

        return wrappers;
    }
}
