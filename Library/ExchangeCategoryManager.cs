/*
 * Keeps a case-insensitive cache of Exchange color categories and keeps it in step with the master
 * category list that Exchange stores as a user configuration on the Calendar folder. Initialize
 * must run first. It loads the Calendar folder and then reads the stored list, creating a default
 * list when none exists, and copies each category into the cache. GetOrCreateCategory answers from
 * the cache when it can. Otherwise it adds a new colored category to the in-memory list, writes
 * the whole list back to Exchange and caches the new entry. Failures are logged, not thrown.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS.Categories;

using Independentsoft.Exchange;

using NLog;

using System;
using System.Collections.Concurrent;
using System.Linq;

using Master = MelveVia.Migrate.Migration.ExchangeWS.Categories.MasterCategoryList;
using Category = MelveVia.Migrate.Migration.ExchangeWS.Categories.Category;
using ExchangeService = MelveVia.Migrate.Migration.ExchangeWS.ExchangeService;
using UserConfiguration = MelveVia.Migrate.Migration.Core.UserConfiguration;

/// <summary>
/// Represents outlook element information.
/// </summary>
internal sealed class ExchangeCategoryManager
{

    /// <summary>
    /// Gets or sets hash table that will store information (names) about categories.
    /// </summary>
    ConcurrentDictionary<string, Category> Categories { get; set; } = new ConcurrentDictionary<string, Category>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Gets or sets XML Node that will contain all information about categories.
    /// </summary>
    private Master? MasterCategories { get; set; }

    /// <summary>
    /// Gets or sets Outlook Folder that will contains master category list.
    /// </summary>
    private Independentsoft.Exchange.Folder? FolderId { get; set; }

    /// <summary>
    /// Wrapper whose folder lookup and underlying Service calls read, create and update the
    /// category configuration.
    /// </summary>
    private readonly ExchangeService _exchangeService;
    private readonly String _importName;

    /// <summary>
    /// Logger for ExchangeCategoryManager.
    /// </summary>
    private static readonly NLog.Logger log = NLog.LogManager.GetLogger(nameof(ExchangeCategoryManager));

    public ExchangeCategoryManager(ExchangeService service, UserConfiguration user)
    {
        this._exchangeService = service;
        this._importName = user.ImportName;
    }

    /// <summary>
    /// Returns a hashtable with all fields currently defined in the categoriesFolder.
    /// </summary>
    public ConcurrentDictionary<string, Category> GetCategories()
    {
        return this.Categories;
    }

    /// <summary>
    /// Allow Setting a Hashtable of Categories.
    /// </summary>
    private void SetCategories(ConcurrentDictionary<string, Category> ht)
    {
        this.Categories = ht;
    }

    public void Initialize()
    {
        log.Debug("Getting Category Folder");

        // Stays null if this call yields no folder, in which case the master list is not loaded
        // and GetOrCreateCategory cannot add categories.
        this.FolderId = this._exchangeService.GetFolder(Independentsoft.Exchange.StandardFolder.Calendar, new Independentsoft.Exchange.FolderShape(ItemPropertyPathCatalog.GetFolderPaths()));

        this.GetExchangeCategoryMasterList();
    }

    /// <summary>
    /// Reads the master list on the Calendar folder. When the list is missing it writes a default
    /// list and reads it again. On success it fills MasterCategories and the cache; on any failure
    /// MasterCategories is left null or cleared to null.
    /// </summary>
    private void GetExchangeCategoryMasterList()
    {
        if (this.FolderId != null)
        {
            log.Debug("Getting master category list from Exchange");

            Independentsoft.Exchange.GetUserConfigurationResponse response;
            Independentsoft.Exchange.UserConfiguration? configData;
            Master categoryMasterList;

            try
            {
                response = this._exchangeService.Service.GetUserConfiguration(new Independentsoft.Exchange.UserConfigurationName(MasterCategoryList.Namespace, this.FolderId.FolderId), UserConfigurationProperty.XmlData);

                // A missing list is not an error here: the default list is created on the server
                // so that later updates have something to replace.
                if (response.ResponseCode == Independentsoft.Exchange.ResponseCode.ErrorItemNotFound)
                {
                    log.Debug("{0}", response.ResponseCode);

                    categoryMasterList = MasterCategoryList.Default();

                    configData = new Independentsoft.Exchange.UserConfiguration(new Independentsoft.Exchange.UserConfigurationName(MasterCategoryList.Namespace, this.FolderId.FolderId));
                    configData.XmlData = categoryMasterList.GetBase64();

                    try
                    {
                        log.Debug("Getting maser.");

                        this._exchangeService.Service.CreateUserConfiguration(configData);

                        log.Debug("Get master again.");

                        // This second read asks for no XmlData property, unlike the first read.
                        response = this._exchangeService.Service.GetUserConfiguration(new Independentsoft.Exchange.UserConfigurationName(MasterCategoryList.Namespace, this.FolderId.FolderId));

                        if (response.ResponseCode == Independentsoft.Exchange.ResponseCode.ErrorItemNotFound)
                        {
                            log.Warn("{0}", response.ResponseCode);
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Warn(ex, "Error: {0}", ex.Message);
                        // Returns with MasterCategories still null, so every later call to
                        // GetOrCreateCategory returns null for names that are not already cached.
                        return;
                    }
                }

                if (response.ResponseCode == Independentsoft.Exchange.ResponseCode.NoError)
                {
                    log.Debug("Response OK");
                    if(response.UserConfiguration != null)
                    {
                        log.Debug("{0}", response.UserConfiguration.XmlData);
                    }

                    MasterCategories = Master.LoadFromBase64(response.UserConfiguration!.XmlData);

                    foreach (Category cat in MasterCategories.Categories)
                    {
                        this.GetCategories()[cat.Name] = cat;
                    }
                }
                else
                {
                    log.Warn("Error: {0}", response.ResponseCode);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the reads or the parsing leaves the manager without a master
                // list, so new categories cannot be added.
                this.MasterCategories = null;
                log.Warn(ex, "Get Master: {0}", ex.Message);
            }
        }
        else
        {
            log.Warn("FolderId null");
        }
    }

    /// <summary>
    /// Returns the Exchange category for the given category, adding it to the master category list when it is missing.
    /// </summary>
    public Category? GetOrCreateCategory(ColoredCategory category)
    {
        // The cache lookup and everything after it use the adjusted name, not category.Name.
        string toEx = StringUtil.GetValidExchangeCategory(category.Name);

        if (this.GetCategories().ContainsKey(toEx))
        {
            return this.GetCategories()[toEx];
        }

        // Both values are only set by a successful Initialize.
        if (this.FolderId != null && this.MasterCategories != null)
        {
            log.Debug("New Category '{0}'. Adding.", toEx);

            Category newCategory;
            int colorIndex;

            // A ColorIndex of -2 maps to -1, and 0 to 24 is used as given. Any other value, such
            // as 30 or -1, gets a color from hashing the adjusted name, so the same name always
            // gets the same color.
            if (category.ColorIndex == -2)
                colorIndex = -1;
            //Use specified color
            else if (category.ColorIndex >= 0 && category.ColorIndex < 25)
                colorIndex = category.ColorIndex;
            else
                //Pick a random (but stable) color for this category
                colorIndex = DeterministicCategoryHash.GetBucket(toEx, 25) - 1;
            newCategory = MasterCategoryList.GetCategory((CategoryColor)Enum.ToObject(typeof(CategoryColor), colorIndex), toEx, false);

            // If the list already holds an equal category, nothing is written and the method
            // returns null.
            if (!this.MasterCategories.Categories.Contains(newCategory))
            {
                log.Debug("Add.");

                this.MasterCategories.Categories.Add(newCategory);
                // The full list is written back each time, not just the new entry.
                Independentsoft.Exchange.UserConfiguration configData = new Independentsoft.Exchange.UserConfiguration(new Independentsoft.Exchange.UserConfigurationName(MasterCategoryList.Namespace, this.FolderId.FolderId));
                configData.XmlData = this.MasterCategories.GetBase64();

                try
                {
                    log.Debug("Update master");
                    this._exchangeService.Service.UpdateUserConfiguration(configData);
                }
                catch (Exception ex)
                {
                    log.Warn(ex, "Error: {0}", ex.Message);
                }
                // Cached and returned even if the update above failed, so this run can use the
                // category even when Exchange does not store it.
                this.GetCategories()[newCategory.Name] = newCategory;

                return newCategory;
            }
        }

        return null;
    }
}
