/*
 * Checks how LabelBudgetCalculator splits the label quota between folders (first argument) and
 * categories (second argument). What does not fit is counted as virtual.
 */
using MelveVia.Migrate.Migration.Core.Coop;
using Xunit;

namespace MelveVia.Tests.Engine
{
    // Co-existence maps source folders and categories to destination labels within the label quota;
    // what does not fit becomes virtual.
    public class LabelBudgetTests
    {
        [Fact]
        public void Few_categories_reserve_room_for_future_ones_and_folders_get_the_rest()
        {
            // With 10000 folders and 20 categories, the test expects 9900 labels to share. The
            // categories take 20 and 400 more are held back for new ones, leaving 9480 for
            // folders, so 520 folders are virtual.
            var budget = new LabelBudgetCalculator(LabelQuotaSettings.Production).CalculateBudget(10000, 20);

            Assert.Equal(20, budget.CategoryLabelQuota);
            Assert.Equal(9900 - (20 + 400), budget.FolderLabelQuota);
            Assert.Equal(10000 - budget.FolderLabelQuota, budget.VirtualFolderCount);
            Assert.True(budget.RequiresVirtualItems);
        }

        [Fact]
        public void Categories_beyond_their_maximum_become_virtual()
        {
            // The 600 categories pass the maximum of 500, so 100 become virtual, while all 100
            // folders fit.
            var budget = new LabelBudgetCalculator(LabelQuotaSettings.Production).CalculateBudget(100, 600);

            Assert.Equal(500, budget.CategoryLabelQuota);
            Assert.Equal(100, budget.VirtualCategoryCount);
            Assert.Equal(100, budget.FolderLabelQuota);
            Assert.Equal(0, budget.VirtualFolderCount);
        }

        [Fact]
        public void Minimum_folder_quota_wins_over_categories()
        {
            // A reserve of 50 leaves 9950 labels. The 9800 folder minimum is met first, leaving
            // 150 for categories, so 150 of the 300 become virtual.
            var settings = new LabelQuotaSettings(maxCategoryLabels: 500, systemReserve: 50, minimumFolderQuota: 9800);

            var budget = new LabelBudgetCalculator(settings).CalculateBudget(20000, 300);

            Assert.Equal(9800, budget.FolderLabelQuota);
            Assert.Equal(9950 - 9800, budget.CategoryLabelQuota);
            Assert.Equal(300 - 150, budget.VirtualCategoryCount);
        }

        [Fact]
        public void Negative_counts_count_as_none()
        {
            // Negative counts are read as zero, so nothing is allocated.
            var budget = new LabelBudgetCalculator(LabelQuotaSettings.Test).CalculateBudget(-5, -1);

            Assert.Equal(0, budget.TotalAllocated);
            Assert.False(budget.RequiresVirtualItems);
        }
    }
}
