/*
 * Declares a Graph read of a user's Outlook master category list.
 */
using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces
{
    public interface IOutlookService
    {
        Task<List<OutlookCategory>> GetAllMasterCategories(string userId);
    }
}
