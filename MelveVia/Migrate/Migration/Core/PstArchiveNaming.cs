using System.ComponentModel;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// How migrated items are placed in folders or labels. The two Pst options build on the
    /// archive's own folder tree, and the "Label" options add the label or category as well.
    /// </summary>
    public enum PstArchiveNaming
    {
        [Description("Single Label/Folder")]
        SingleLabel,
        [Description("Original Folder Structure")]
        OriginalFolderStructure,
        [Description("Original Folder Structure and Label/Category")]
        OriginalLabelAndFolderStructure,
        [Description("PST Archive Folder Structure")]
        PstFolderStructure,
        [Description("PST Archive Folder Structure and Label/Category")]
        PstLabelAndFolderStructure,

        // Values that callers name and that had no member of their own.
        OriginalAndCustomLabels = 5,
        OriginalAndCustomLabelsWithCustomFolderAndLabel = 6,

        // Other spellings that callers use for the values above.
        OriginalFolderPaths = OriginalFolderStructure,
        OriginalFolderPathsWithCustomLabel = OriginalLabelAndFolderStructure,
        PstPathWithLabel = PstLabelAndFolderStructure,
        PstPathWithPersonalLabel = PstLabelAndFolderStructure,
    }
}
