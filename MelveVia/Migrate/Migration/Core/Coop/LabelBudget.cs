namespace MelveVia.Migrate.Migration.Core.Coop;

/// <summary>
/// Outcome of LabelBudgetCalculator.CalculateBudget: real label quotas plus the overflow counts for
/// folders and categories that must be handled virtually.
/// </summary>
public class LabelBudget
{
    private int _folderLabelQuota;
    private int _categoryLabelQuota;
    private int _systemReserve;
    private int _virtualFolderCount;
    private int _virtualCategoryCount;
    private int _totalCustomFolders;
    private int _totalCategories;
    private int _maxAllocatable;

    /// <summary>
    /// Maximum labels allocated to custom folders
    /// </summary>
    public int FolderLabelQuota{get=>_folderLabelQuota;set=>_folderLabelQuota=value;}

    /// <summary>
    /// Maximum labels allocated to Google Mail categories
    /// </summary>
    public int CategoryLabelQuota{get=>_categoryLabelQuota;set=>_categoryLabelQuota=value;}

    /// <summary>
    /// Reserved labels for system use
    /// </summary>
    public int SystemReserve{get=>_systemReserve;set=>_systemReserve=value;}

    /// <summary>
    /// Number of virtual folders (count exceeding FolderLabelQuota)
    /// </summary>
    public int VirtualFolderCount{get=>_virtualFolderCount;set=>_virtualFolderCount=value;}

    /// <summary>
    /// Number of virtual categories (count exceeding CategoryLabelQuota)
    /// </summary>
    public int VirtualCategoryCount{get=>_virtualCategoryCount;set=>_virtualCategoryCount=value;}

    /// <summary>
    /// Total custom folders found in source
    /// </summary>
    public int TotalCustomFolders{get=>_totalCustomFolders;set=>_totalCustomFolders=value;}

    /// <summary>
    /// Total categories found
    /// </summary>
    public int TotalCategories{get=>_totalCategories;set=>_totalCategories=value;}

    /// <summary>
    /// Maximum allocatable labels
    /// </summary>
    public int MaxAllocatable{get=>_maxAllocatable;set=>_maxAllocatable=value;}

    /// <summary>
    /// Total allocated labels (folders + categories)
    /// </summary>
    public int TotalAllocated => FolderLabelQuota + CategoryLabelQuota;

    /// <summary>
    /// Total virtual items
    /// </summary>
    public int TotalVirtual => VirtualFolderCount + VirtualCategoryCount;

    /// <summary>
    /// Whether virtual items are needed
    /// </summary>
    public bool RequiresVirtualItems => TotalVirtual > 0;

    /// <summary>
    /// Display string for logging
    /// </summary>
    public override string ToString()
    {
        // Prints allocated against found for each kind, for example "Folders=8900/9000".
        return $"LabelBudget: " +
               $"Folders={FolderLabelQuota}/{TotalCustomFolders} (Virtual: {VirtualFolderCount}), " +
               $"Categories={CategoryLabelQuota}/{TotalCategories} (Virtual: {VirtualCategoryCount}), " +
               $"Total={TotalAllocated}/{MaxAllocatable}";
    }
}
