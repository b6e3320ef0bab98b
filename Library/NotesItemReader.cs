/*
 * Reads Notes documents through the Domino COM interop and turns item values into plain .NET
 * values: strings, joined strings, ints, dates and lists. Multi-value items arrive as object
 * arrays. The text readers join them with "@@", the single-value readers take element zero, and
 * the list readers filter by type. Missing or unusable values come back as sentinels (empty
 * string, empty list, Int32.MinValue, DateTime.MinValue) rather than exceptions, and
 * ResolveDocumentDate relies on the DateTime.MinValue sentinel to walk its fallback chain. Trace
 * output goes to one shared static NLog logger and is only built when trace level is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Domino;

using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;

using Logger = NLog.Logger;
using LogManager = NLog.LogManager;

/// <summary>
/// Helper class to read Notes documents and views
/// </summary>
internal sealed class NotesItemReader
{

    /// <summary>
    /// Sets wheter is allowed or not to migrate folder
    /// </summary>
    /// <param name="configuration">Migration configuration</param>
    /// <param name="db">Notes database where is the folder</param>
    /// <returns>true if is allowed, false otherwise</returns>
    internal static bool IsFolderMigrationAllowed(Configuration configuration, string db)
    {
        // A null database name is treated as allowed without consulting the configuration.
        if (db == null) return true;

        // Database names found in FolderLocations.Map are checked by their mapped location with an
        // empty folder name. Any other name is passed as the folder name itself, with
        // FolderLocation.View as its location.
        if (FolderLocations.Map.ContainsKey(db))
        {
            return FolderNameUtils.AllowFolderMigration(configuration, string.Empty, FolderLocations.Map[db]);
        }
        else
        {
            return FolderNameUtils.AllowFolderMigration(configuration, db, FolderLocation.View);
        }
    }


    /// <summary>
    /// Shared by every method here. Trace calls are guarded by IsTraceEnabled, so COM property
    /// reads and string formatting are skipped when tracing is off.
    /// </summary>
    private static Logger tlog = LogManager.GetLogger("CMA-Log-NotesHelpers");


    /// <summary>
    /// Dumps the view's properties at trace level. Each line reads a COM property, so nothing here
    /// runs unless tracing is enabled.
    /// </summary>
    public static void TraceViewDetails(NotesView view)
    {
        if (tlog.IsTraceEnabled)
        {
            tlog.Trace(String.Format(@"****** BEGIN VIEW ATTRIBUTES ------"));
            tlog.Trace(String.Format(@"Name: {0}", view.Name));
            tlog.Trace(String.Format(@"Aliases: {0}", view.Aliases));
            tlog.Trace(String.Format(@"AutoUpdate: {0}", view.AutoUpdate));
            tlog.Trace(String.Format(@"BackgroundColor: {0}", view.BackgroundColor));
            tlog.Trace(String.Format(@"ColumnCount: {0}", view.ColumnCount));
            // ColumnNames comes back as an untyped object and is cast to an object array, giving
            // one trace line per column.
            foreach (object obj in (object[])view.ColumnNames)
            {
                tlog.Trace(String.Format(@"ColumnName: {0}", obj));
            }
            tlog.Trace(String.Format(@"Created: {0}", view.Created));
            tlog.Trace(String.Format(@"EntryCount: {0}", view.EntryCount));
            tlog.Trace(String.Format(@"HeaderLines: {0}", view.HeaderLines));
            tlog.Trace(String.Format(@"HttpURL: {0}", view.HttpURL));
            tlog.Trace(String.Format(@"IsCalendar: {0}", view.IsCalendar));
            tlog.Trace(String.Format(@"IsCategorized: {0}", view.IsCategorized));
            tlog.Trace(String.Format(@"IsConflict: {0}", view.IsConflict));
            tlog.Trace(String.Format(@"IsDefaultView: {0}", view.IsDefaultView));
            tlog.Trace(String.Format(@"IsFolder: {0}", view.IsFolder));
            tlog.Trace(String.Format(@"IsHierarchical: {0}", view.IsHierarchical));
            tlog.Trace(String.Format(@"IsModified: {0}", view.IsModified));
            tlog.Trace(String.Format(@"IsPrivate: {0}", view.IsPrivate));
            tlog.Trace(String.Format(@"IsProhibitDesignRefresh: {0}", view.IsProhibitDesignRefresh));
            tlog.Trace(String.Format(@"LastModified: {0}", view.LastModified));
            tlog.Trace(String.Format(@"LockHolders: {0}", view.LockHolders));
            tlog.Trace(String.Format(@"NotesURL: {0}", view.NotesURL));
            tlog.Trace(String.Format(@"Parent: {0}", view.Parent));
            tlog.Trace(String.Format(@"ProtectReaders: {0}", view.ProtectReaders));
            tlog.Trace(String.Format(@"Readers: {0}", view.Readers));
            tlog.Trace(String.Format(@"RowLines: {0}", view.RowLines));
            tlog.Trace(String.Format(@"SelectionFormula: {0}", view.SelectionFormula));
            tlog.Trace(String.Format(@"SPACING: {0}", view.SPACING));
            tlog.Trace(String.Format(@"TopLevelEntryCount: {0}", view.TopLevelEntryCount));
            tlog.Trace(String.Format(@"UniversalID: {0}", view.UniversalID));
            tlog.Trace(String.Format(@"ViewInheritedName: {0}", view.ViewInheritedName));
        }
    }

    /// <summary>
    /// Gets all items from notes document
    /// </summary>
    /// <param name="doc">Notes document</param>
    /// <returns>All items of the document</returns>
    public static Dictionary<string, string> ReadDocumentItems(Configuration configuration, NotesDocument doc, string db)
    {
        if (tlog.IsTraceEnabled)
        {
            tlog.Trace("db={0}", db);
            tlog.Trace("NotesId={0}", doc.UniversalID);
        }

        NotesItem item;
        // Maps item name to text. A second item with the same name makes Add throw, which the
        // empty catch below absorbs, so the first value is kept.
        Dictionary<string, string> items = new Dictionary<string, string>();
        // Items is a COM array. Element i is read through Array.GetValue, and each element is
        // released in finally after use.
        Array arrItem = (Array)doc.Items;

        for (int i = 0; i < arrItem.Length; i++)
        {
            item = null;

            try
            {
                item = (NotesItem)arrItem.GetValue(i);

                // Single string values are stored as they are.
                if (item.Values is string)
                {
                    items.Add(item.Name, item.Values.ToString());

                    if (tlog.IsTraceEnabled)
                    {
                        tlog.Trace(String.Format("{0} => {1}", item.Name, item.Values));
                    }
                }
                else
                {
                    // Any other value is cast to object[]. A value of another shape throws here,
                    // and the catch skips that item without a trace.
                    object[] itemValues = (object[])item.Values;

                    // Empty arrays add no entry, so the item is absent from the result rather than
                    // mapped to an empty string.
                    if (itemValues.Length > 0)
                    {
                        var strValues = new StringBuilder();
                        string sep = string.Empty;

                        // Values are joined with "@@": ["a", 2.0, "b"] becomes "a@@2@@b". A null
                        // element appends nothing, so [null, "x"] becomes "@@x".
                        foreach (var itemValue in itemValues)
                        {
                            strValues.Append(sep);

                            if (tlog.IsTraceEnabled)
                            {
                                tlog.Trace("itemValue.GetType()={0}", itemValue?.GetType());
                            }

                            strValues.Append(itemValue);
                            sep = @"@@";
                        }

                        items.Add(item.Name, strValues.ToString());

                        if (tlog.IsTraceEnabled)
                        {
                            tlog.Trace(String.Format("{0} => {1}", item.Name, strValues.ToString()));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Released in finally so each item's COM reference is dropped even when reading it
                // failed.
                if (item != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(item);
                }
            }
        }

        return items;
    }

    /// <summary>
    /// Gets a item value as string.
    /// </summary>
    /// <param name="doc">Notes Document</param>
    /// <param name="itemName">Item Name</param>
    /// <returns>String value</returns>
    public static String GetItemText(NotesDocument doc, String itemName)
    {
        // Returns the whole item as text. Arrays are joined with "@@" the same way
        // ReadDocumentItems joins them, an empty array or a missing value gives an empty string,
        // and any other value uses ToString.
        Object value = doc.GetItemValue(itemName);

        if (value == null) return String.Empty;

        if (value is object[])
        {
            object[] values = (object[])value;
            String delimiter = String.Empty;

            if (values.Length > 0)
            {
                StringBuilder sb = new StringBuilder();

                foreach (object v in values)
                {
                    sb.Append(delimiter);
                    sb.Append(v);
                    delimiter = @"@@";
                }

                return sb.ToString();
            }
            return String.Empty;
        }

        return value.ToString();
    }

    /// <summary>
    /// Gets a item value as string as the first value inside the item.
    /// </summary>
    /// <param name="doc">Notes Document</param>
    /// <param name="itemName">Item Name</param>
    /// <returns>String value</returns>
    public static String GetFirstItemText(NotesDocument doc, String itemName)
    {
        // Only element zero of an array is used. A null first element gives an empty string, as
        // does an empty array.
        Object value = doc.GetItemValue(itemName);

        if (value == null) return String.Empty;

        if (value is object[])
        {
            object[] values = (object[])value;

            if (values.Length > 0)
            {
                if (values[0] == null) return String.Empty;
                return values[0].ToString();
            }
            return String.Empty;
        }

        return value.ToString();
    }

    /// <summary>
    /// Gets a item value as int.
    /// </summary>
    /// <param name="doc">Notes Document</param>
    /// <param name="itemName">Item Name</param>
    /// <returns>INT value</returns>
    public static int GetItemInt(NotesDocument doc, String itemName)
    {
        // Parses the first value: a Notes number 42.0 becomes "42" and parses, while 42.5 gives
        // "42.5" and fails.
        String value = GetFirstItemText(doc, itemName);

        if (!String.IsNullOrEmpty(value))
        {
            int result = 0;

            if (Int32.TryParse(value, out result))
            {
                return result;
            }
        }

        // Int32.MinValue is the sentinel for missing, empty or unparseable values, so callers must
        // test for it rather than for zero.
        return Int32.MinValue;
    }

    /// <summary>
    /// Get a object notes items value as string list.
    /// </summary>
    /// <param name="doc">notes document</param>
    /// <param name="itemName">item name</param>
    /// <returns>list of printable items</returns>
    public static List<String> GetItemTextList(NotesDocument doc, String itemName)
    {
        List<String> result = new List<String>();

        Object value = doc.GetItemValue(itemName);

        if (value == null) return result;

        // Only array values yield entries, and null elements are dropped. A non-array value
        // returns the empty list.
        if (value is object[])
        {
            foreach (object v in (object[])value)
            {
                if (v != null) result.Add(v.ToString());
            }

            return result;
        }

        return result;
    }

    /// <summary>
    /// Gets a item value as DateTime
    /// </summary>
    /// <param name="doc">Notes document</param>
    /// <param name="itemName">Item name</param>
    /// <returns>DateTime value</returns>
    public static DateTime GetItemDate(NotesDocument doc, String itemName)
    {
        Object value = doc.GetItemValue(itemName);
        // Only the first element counts, and only when it is already a DateTime. A non-array
        // value, an empty array or another type all give DateTime.MinValue, which callers read as
        // no date.
        if (value == null) return DateTime.MinValue;

        Object[] values = value as Object[];

        if (values != null && values.Length > 0 && values[0] != null && values[0] is DateTime)
        {
            return (DateTime)values[0];
        }
        else
        {
            return DateTime.MinValue;
        }
    }

    /// <summary>
    /// Get a object notes items value as DateTime list.
    /// </summary>
    /// <param name="doc">Notes Document</param>
    /// <param name="itemName">Item Name</param>
    /// <returns>list of DateTime</returns>
    public static List<DateTime> GetItemDateList(NotesDocument doc, String itemName)
    {
        List<DateTime> result = new List<DateTime>();

        Object value = doc.GetItemValue(itemName);

        if (value == null) return result;

        // Null and non-DateTime elements are skipped, so the list can be shorter than the item. A
        // non-array value gives an empty list.
        if (value is object[])
        {
            foreach (var v in (object[])value)
            {
                if (v != null && v is DateTime)
                {
                    result.Add((DateTime)v);
                }
            }

            return result;
        }

        return result;
    }

    /// <summary>
    /// Gets the document date/time.
    /// </summary>
    /// <param name="doc">Notes document</param>
    /// <returns>DateTime</returns>
    internal static DateTime ResolveDocumentDate(NotesDocument doc)
    {
        DateTime result;

        // Every candidate is read up front, and the first one that is not DateTime.MinValue wins.
        // Example: a missing $LastModified gives MinValue, so a present $Revised is used and
        // Created is never reached.
        DateTime lastModified = GetItemDate(doc, "$LastModified");

        // Created comes from the document property rather than from an item, and is cast directly.
        DateTime created = (DateTime)doc.Created;
        DateTime revised = GetItemDate(doc, "$Revised");
        DateTime updated = GetItemDate(doc, "$Updated");
        DateTime modified = GetItemDate(doc, "$Modified");
        DateTime published = GetItemDate(doc, "$Published");
        // Two further item names are fetched by key through the string lookup and serve as the
        // last fallbacks.
        DateTime firstFallback = GetItemDate(doc, ObfuscatedStrings.Lookup(522562673));
        DateTime secondFallback = GetItemDate(doc, ObfuscatedStrings.Lookup(522562666));

        //Order of importance: LastModified, Revised, Created, Updated, Modified, Published, then two further items
        result = lastModified;
        if (result.Equals(DateTime.MinValue))
        {
            result = revised;
        }
        if (result.Equals(DateTime.MinValue))
        {
            result = created;
        }
        if (result.Equals(DateTime.MinValue))
        {
            result = updated;
        }
        if (result.Equals(DateTime.MinValue))
        {
            result = modified;
        }
        if (result.Equals(DateTime.MinValue))
        {
            result = published;
        }
        if (result.Equals(DateTime.MinValue))
        {
            result = firstFallback;
        }
        if (result.Equals(DateTime.MinValue))
        {
            result = secondFallback;
        }

        // If every candidate is DateTime.MinValue, that value is returned unchanged.
        return result;
    }
}
