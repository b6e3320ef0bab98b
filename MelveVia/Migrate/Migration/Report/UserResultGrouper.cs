/*
 * Fills two caller-supplied dictionaries, keyed by user id, with failed export and import results.
 * Each user first gets an empty list in both dictionaries. Results with a success or
 * success-exists code are skipped.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Report;

internal sealed class UserResultGrouper
{
    public static void GroupResultsByUser(List<IUserStatistics> users, List<ItemResultExport> items, List<ItemResultImport> docsendOrder, 
        Dictionary<string, List<ItemResultExport>> booksResults, Dictionary<string, List<ItemResultImport>> bookResultsImport)
    {
            // Keys already present keep their existing lists, so repeated calls with the same
            // dictionaries add to earlier contents.
            foreach (var user in users)
            {
                if (!booksResults.ContainsKey(user.UserId))
                {
                    booksResults.Add(user.UserId, new List<ItemResultExport>());
                }
                if (!bookResultsImport.ContainsKey(user.UserId))
                {
                    bookResultsImport.Add(user.UserId, new List<ItemResultImport>());
                }
            }

            foreach (var item in items)
            {
                if (item.Code != ItemResult.RESULT_SUCCESS && item.Code != ItemResult.RESULT_SUCCESS_EXISTS)
                {
                    // A failed export whose user id is neither in users nor already a key is
                    // dropped, not given a new list.
                    if (booksResults.ContainsKey(item.UserId))
                    {
                        booksResults[item.UserId].Add(item);
                    }
                }
            }
            // Import results follow the same filtering into the second dictionary.
            foreach (var item in docsendOrder)
            {
                if (item.Code != ItemResult.RESULT_SUCCESS && item.Code != ItemResult.RESULT_SUCCESS_EXISTS)
                {
                    if (bookResultsImport.ContainsKey(item.UserId))
                    {
                        bookResultsImport[item.UserId].Add(item);
                    }
                }
            }
    }
}
