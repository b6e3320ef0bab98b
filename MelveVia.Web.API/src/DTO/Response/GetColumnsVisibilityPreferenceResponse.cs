/*
 * Carries one boolean per table column saying whether that column is shown. Every flag defaults to
 * false, so a new instance hides all columns until each is set.
 */
namespace MelveVia.Web.API.DTO.Response
{
    public class GetColumnsVisibilityPreferenceResponse
    {
        /// <summary>
        /// Each flag is independent, and nothing here requires at least one column to stay visible.
        /// </summary>
        public bool ShowArchivePathCol { get; set; }
        public bool ShowCalendarCol { get; set; }
        public bool ShowChannelsCol { get; set; }
        public bool ShowContactsCol { get; set; }
        public bool ShowFamilyNameCol { get; set; }
        public bool ShowDocPathCol { get; set; }
        public bool ShowDocPathDestCol { get; set; }
        public bool ShowDriveCol { get; set; }
        public bool ShowExportNameCol { get; set; }
        public bool ShowImportNameCol { get; set; }
        public bool ShowMailCol { get; set; }
        public bool ShowGivenNameCol { get; set; }
        public bool ShowNotesCol { get; set; }
        public bool ShowPasswordCol { get; set; }
        public bool ShowSitesCol { get; set; }

        public bool ShowTasksCol { get; set; }

        public bool ShowLinksParserCol { get; set; }
    }
}
