namespace MelveVia.Migrate.Migration.Core.Coop;

/// <summary>
/// Immutable label limits fed to LabelBudgetCalculator. Its ToString reports the mode for logs.
/// </summary>
public class LabelQuotaSettings
{
    private readonly int _maxCategoryLabels;
    private readonly int _systemReserve;
    private readonly int _minimumFolderQuota;
    private readonly int _maxTotalLabels;
    private readonly int _maxAllocatable;
    private readonly int _categoryReserveThreshold;
    private readonly bool _isTestMode;

    /// <summary>
    /// Create quota settings with optional test mode presets
    /// </summary>
    /// <param name="useTestPresets">If true, uses test presets (50, 10, 800). If false, uses production defaults (500, 100, 8000).</param>
    public LabelQuotaSettings(bool useTestPresets = false)
    {
        // Test mode flag, used only in ToString output.
        this._isTestMode = useTestPresets;
        
        if (useTestPresets)
        {
            // Test presets: Use test-scenario numbers for faster testing
            this._maxCategoryLabels = 50;      // Test: max category labels
            this._systemReserve = 10;      // Test: system reserve
            this._minimumFolderQuota = 800;     // Test: min folder quota
            this._maxTotalLabels = 1000;    // Test: max total labels
            // Kept equal to MaxTotalLabels minus SystemReserve by hand. Change all three together.
            this._maxAllocatable = 990;     // Test: 1000 - 10 reserve = 990
        }
        else
        {
            // Production defaults
            this._maxCategoryLabels = 500;      // Default max category labels
            this._systemReserve = 100;       // Default system reserve
            this._minimumFolderQuota = 8000;      // Default min folder quota
            this._maxTotalLabels = 10000;    // Max total labels
            // Hard-coded as 10000 - 100. Changing either neighbor alone leaves this out of step.
            this._maxAllocatable = 9900;     // MaxAllocatable = 10000 - 100
        }
        
        // The same threshold of 100 applies in both modes. In test mode it is never read, since
        // the calculator uses it only when SystemReserve is 100.
        this._categoryReserveThreshold = 100;            // Threshold for category reserve logic
    }

    /// <summary>
    /// Custom limits with the total fixed at 10000. Arguments are not validated, so a reserve above
    /// 10000 gives a negative MaxAllocatable.
    /// </summary>
    public LabelQuotaSettings(
        int maxCategoryLabels,
        int systemReserve,
        int minimumFolderQuota)
    {
        this._maxCategoryLabels = maxCategoryLabels;
        this._systemReserve = systemReserve;
        this._minimumFolderQuota = minimumFolderQuota;
        this._maxTotalLabels = 10000; // Fixed: always 10000
        // Derived from systemReserve, for example a reserve of 100 gives 9900.
        this._maxAllocatable = 10000 - systemReserve;
        this._categoryReserveThreshold = 100;
        this._isTestMode = false;
    }

    /// <summary>
    /// Maximum labels allocated to Google Mail categories (500 in normal mode, 50 in test mode)
    /// </summary>
    public int MaxCategoryLabels => this._maxCategoryLabels;

    /// <summary>
    /// Labels reserved for system operations (100 in normal mode, 10 in test mode)
    /// </summary>
    public int SystemReserve => this._systemReserve;

    /// <summary>
    /// Minimum labels guaranteed for custom folders
    /// </summary>
    /// <remarks>
    /// SAFEGUARD: Ensures custom folders always get at least this many labels,
    /// regardless of how many categories are present
    /// </remarks>
    public int MinimumFolderQuota => this._minimumFolderQuota;

    /// <summary>
    /// Maximum total labels allowed (10,000 in normal mode, 1,000 in test mode)
    /// </summary>
    public int MaxTotalLabels => this._maxTotalLabels;

    /// <summary>
    /// Maximum labels available for allocation (MaxTotalLabels - SystemReserve)
    /// - Normal mode: 10,000 - 100 = 9,900
    /// - Test mode: 1,000 - 10 = 990
    /// </summary>
    public int MaxAllocatable => this._maxAllocatable;

    /// <summary>
    /// Threshold for category reserve logic (total categories that trigger full category slot reservation)
    /// </summary>
    /// <remarks>
    /// When total categories < CategoryReserveThreshold: Reserve slots for future categories
    /// When total categories >= CategoryReserveThreshold: Allocate full MaxCategoryLabels slots
    /// </remarks>
    public int CategoryReserveThreshold => this._categoryReserveThreshold;

    /// <summary>
    /// Whether test mode is active (true) or using production defaults (false)
    /// </summary>
    public bool IsTestMode => this._isTestMode;

    /// <summary>
    /// Production defaults (500 category, 100 reserve, 8000 folder)
    /// </summary>
    public static LabelQuotaSettings Production => new LabelQuotaSettings(false);

    /// <summary>
    /// Test mode presets (50 category, 10 reserve, 800 folder)
    /// </summary>
    public static LabelQuotaSettings Test => new LabelQuotaSettings(true);

    /// <summary>
    /// Used for logging the active limits.
    /// </summary>
    public override string ToString()
    {
        string mode = IsTestMode ? "TEST" : "NORMAL";
        return $"{mode} LabelQuotaSettings: " +
               $"Max={MaxTotalLabels}, Category={MaxCategoryLabels}, " +
               $"Reserve={SystemReserve}, MinFolder={MinimumFolderQuota}, " +
               $"Allocatable={MaxAllocatable}";
    }
}
