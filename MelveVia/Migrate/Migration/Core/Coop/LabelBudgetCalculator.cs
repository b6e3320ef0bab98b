namespace MelveVia.Migrate.Migration.Core.Coop;

/// <summary>
/// Calculates dynamic label budget allocation for Google Mail (Gmail API).
/// Uses the label limit from the quota settings with category reserve logic:
/// - System reserve is kept out of the allocatable labels
/// - Categories are allocated up to MaxCategoryLabels if present
/// - Remaining space allocated to custom folders
/// </summary>
public class LabelBudgetCalculator
{
    /// <summary>
    /// Required; the constructor throws on null, so every call to CalculateBudget can read the
    /// settings.
    /// </summary>
    private readonly LabelQuotaSettings _settings;

    public LabelBudgetCalculator(LabelQuotaSettings? settings)
    {
        this._settings = settings ?? throw new ArgumentNullException(nameof(settings));
    }

    /// <summary>
    /// Calculate optimal label allocation based on migration scope
    /// </summary>
    /// <param name="totalCustomFolders">Number of custom folders found in source</param>
    /// <param name="totalCategories">Number of Google Mail categories found</param>
    /// <returns>Label budget with folder and category quotas</returns>
    public LabelBudget CalculateBudget(int totalCustomFolders, int totalCategories)
    {
        // Ensure non-negative inputs
        totalCustomFolders = Math.Max(0, totalCustomFolders);
        // Clamping negative counts to zero keeps the virtual counts and quotas from going
        // negative.
        totalCategories = Math.Max(0, totalCategories);

        // Comes straight from the settings and is not recomputed here.
        int maxAllocatable = _settings.MaxAllocatable; // MaxTotalLabels - SystemReserve

        // Step 1: Categories are allocated up to MaxCategoryLabels
        int categoryQuota = Math.Min(totalCategories, _settings.MaxCategoryLabels);

        // Step 2: Calculate reserve for future categories
        int categoryReserveNeeded = 0;
        // The category reserve logic turns on only when the reserve is exactly 100, as in
        // production defaults or the custom constructor given 100. The test preset (reserve 10)
        // takes the else branch.
        if (_settings.SystemReserve == 100) // Normal mode with category reserve
        {
            // Below the threshold, space is held back for categories added later. Example: 20
            // categories and a max of 500 give 20+(500-100)=420 reserved.
            if (totalCategories < _settings.CategoryReserveThreshold)
            {
                // Reserve slots for future categories
                int futureCategorySlots = _settings.MaxCategoryLabels - _settings.CategoryReserveThreshold;
                categoryReserveNeeded = categoryQuota + futureCategorySlots;
            }
            else
            {
                // Categories have been reached, allocate full category slot
                categoryReserveNeeded = _settings.MaxCategoryLabels;
            }
        }
        else // Other reserves: categories take exactly what they need
        {
            // Categories take only their own count, so folders get all remaining space.
            categoryReserveNeeded = categoryQuota;
        }

        // Step 3: Calculate available quotas
        int availableForFolders = maxAllocatable - categoryReserveNeeded;

        // Step 4: Handle categories that would reduce folder space too much
        // MINIMUM FOLDER QUOTA SAFEGUARD:
        // Ensures custom folders always get at least MinimumFolderQuota,
        // regardless of how many categories are present
        if (availableForFolders < this._settings.MinimumFolderQuota)
        {
            // The minimum folder quota wins over categories. Example for the test preset: 990-800
            // leaves 190 for categories, so 50 found categories still fit. If MinimumFolderQuota
            // exceeds MaxAllocatable, this goes negative.
            availableForFolders = this._settings.MinimumFolderQuota;
            categoryReserveNeeded = maxAllocatable - availableForFolders;
            // The category quota can drop below what Step 1 granted, and the difference shows up
            // as virtual categories.
            categoryQuota = Math.Min(totalCategories, categoryReserveNeeded);
        }

        // Step 5: Allocate folder quota
        int folderQuota = Math.Min(totalCustomFolders, availableForFolders);

        // Virtual counts come from the final quotas, so TotalAllocated plus TotalVirtual equals
        // the source counts.
        return new LabelBudget
        {
            FolderLabelQuota = folderQuota,
            CategoryLabelQuota = categoryQuota,
            SystemReserve = _settings.SystemReserve,
            MaxAllocatable = maxAllocatable,
            VirtualFolderCount = Math.Max(0, totalCustomFolders - folderQuota),
            VirtualCategoryCount = Math.Max(0, totalCategories - categoryQuota),
            TotalCustomFolders = totalCustomFolders,
            TotalCategories = totalCategories
        };
    }

    /// <summary>
    /// Check if the total items would exceed available label slots
    /// </summary>
    public bool WouldExceedLimit(int totalCustomFolders, int totalCategories)
    {
        // Checks the raw sum against MaxAllocatable and ignores the category reserve, so this can
        // be false while CalculateBudget still produces virtual folders.
        return totalCustomFolders + totalCategories > _settings.MaxAllocatable;
    }
}
