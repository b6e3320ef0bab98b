/*
 * Checks, through static calls with inline inputs, how destination names are made acceptable to
 * SharePoint Online and how the OneDrive export builds an item's folder path, picks libraries and
 * derives the admin URL. The class has no fields and each test builds its own inputs, so the tests
 * share no state and their order does not matter.
 */
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.SharePoint.Common;
using Xunit;

namespace MelveVia.Tests.SharePoint
{
    // SharePoint Online's name rules, which every destination path segment goes through before a
    // folder or file is created (SharePointOnlinePathValidator); and how the OneDrive export names an
    // item's folder and picks the libraries it exports, and the admin site it finds from the tenant's domain.
    public class NameRulesTests
    {
        /// <summary>
        /// Traced rows: each refused character becomes one underscore ("a:b*c" gives "a_b_c"), and
        /// outer spaces are trimmed before the reserved-name check, so " lpt1 " gives "lpt1_".
        /// Trailing periods turn into underscores one for one ("..." gives "___"), a blank result
        /// becomes "_", and null passes through as null.
        /// </summary>
        [Theory]
        [InlineData("a:b*c", "a_b_c")]
        [InlineData("x<y>z?\"|", "x_y_z___")]
        [InlineData("  Reports  ", "Reports")]
        [InlineData("CON", "CON_")]
        [InlineData(" lpt1 ", "lpt1_")]
        [InlineData("notes..", "notes__")]
        [InlineData("...", "___")]
        [InlineData("", "_")]
        [InlineData("   ", "_")]
        [InlineData(null, null)]
        public void Folder_names_lose_refused_characters_reserved_names_and_trailing_periods(string name, string expected)
        {
            Assert.Equal(expected, SharePointOnlineValidation.ValidateFolder(name));
        }

        [Fact]
        public void Reserved_strings_are_changed_without_regard_to_case()
        {
            // A reserved whole name gets "_" appended, matched in any case; "Com0" keeps its own
            // casing in the result.
            Assert.Equal("desktop.ini_", SharePointOnlineValidation.SharePointReservedStrings("desktop.ini"));
            Assert.Equal("Com0_", SharePointOnlineValidation.SharePointReservedStrings("Com0"));
            Assert.Equal(".lock_", SharePointOnlineValidation.SharePointReservedStrings(".lock"));
            // The "_vti_" fragment, in any case and anywhere in the name, comes back lowercase
            // without its closing underscore, so "a_VTI_b" gives "a_vtib".
            Assert.Equal("a_vtib", SharePointOnlineValidation.SharePointReservedStrings("a_VTI_b"));
            // A leading "~$" has its tilde replaced by an underscore; the rest of the name is
            // untouched.
            Assert.Equal("_$budget.xlsx", SharePointOnlineValidation.SharePointReservedStrings("~$budget.xlsx"));

            // Only whole names are reserved, and a name already valid comes back as it was.
            Assert.Equal("CONTRACTS", SharePointOnlineValidation.SharePointReservedStrings("CONTRACTS"));
            // Unlike ValidateFolder, which turns an empty name into "_", this helper returns the
            // empty string as it is.
            Assert.Equal("", SharePointOnlineValidation.SharePointReservedStrings(""));
        }

        [Fact]
        public void Only_a_first_folder_named_forms_is_renamed_and_the_path_keeps_its_separators()
        {
            // Only the first segment is tested; the leading separator and every deeper segment are
            // kept as they were.
            Assert.Equal("/Forms_/a/b.txt", SharePointOnlineValidation.ValidateFirstFolder("/Forms/a/b.txt"));
            // A bare name with no separator is matched in any case and keeps its casing, with "_"
            // appended.
            Assert.Equal("forms_", SharePointOnlineValidation.ValidateFirstFolder("forms"));
            // Backslash separators are handled the same way as forward slashes.
            Assert.Equal(@"\Forms_\x", SharePointOnlineValidation.ValidateFirstFolder(@"\Forms\x"));

            // "Forms" below the first level, or as the start of a longer first segment (next
            // line), is left alone.
            Assert.Equal("/Documents/Forms", SharePointOnlineValidation.ValidateFirstFolder("/Documents/Forms"));
            Assert.Equal("/FormsArchive/a", SharePointOnlineValidation.ValidateFirstFolder("/FormsArchive/a"));
            Assert.Equal("", SharePointOnlineValidation.ValidateFirstFolder(""));
        }

        [Fact]
        public void The_largest_file_accepted_is_250_gigabytes_and_the_refused_characters_are_the_nine_of_windows()
        {
            // 250 × 1024³ = 268,435,456,000 bytes; the long literal keeps the product from
            // overflowing int arithmetic.
            Assert.Equal(250L * 1024 * 1024 * 1024, SharePointOnlineValidation.MaxFileSize);
            // Comparing as a string also fixes the order of the characters in SpecialChars.
            Assert.Equal("\"*:<>?/\\|", new string(SharePointOnlineValidation.SpecialChars));
        }
        [Fact]
        public void An_exported_item_is_placed_under_its_library_title_and_the_folders_below_the_library_root()
        {
            // Only the import platform differs between the two configurations, and it decides
            // whether the library title leads the path.
            var toOneDrive = new Configuration(false) { MigrationPlatformImport = MigrationPlatformImport.OneDrive };
            var toExchange = new Configuration(false) { MigrationPlatformImport = MigrationPlatformImport.Office365 };
            const string path = "/sites/team/Shared Documents/Plans/2024/budget.xlsx";

            // Trace: the library root "/Shared Documents" is located in the path, the file name is
            // dropped, and the remaining "Plans/2024" is placed after the title "Documents".
            Assert.Equal("Documents/Plans/2024", OneDriveHelper.GetFolderPathIncludingLibraryTitle(path, "/Shared Documents", "Documents", toOneDrive, string.Empty));
            // A file directly in the library root yields just the title, with no trailing
            // separator.
            Assert.Equal("Documents", OneDriveHelper.GetFolderPathIncludingLibraryTitle("/sites/team/Shared Documents/a.txt", "/Shared Documents", "Documents", toOneDrive, string.Empty));
            // A non-empty last argument is put in front of the title.
            Assert.Equal("Drive/Documents/Plans/2024", OneDriveHelper.GetFolderPathIncludingLibraryTitle(path, "/Shared Documents", "Documents", toOneDrive, "Drive"));
            // A mailbox destination keeps only the folders; an item outside the library root has no folder.
            Assert.Equal("Plans/2024", OneDriveHelper.GetFolderPathIncludingLibraryTitle(path, "/Shared Documents", "Documents", toExchange, string.Empty));
            Assert.Equal(string.Empty, OneDriveHelper.GetFolderPathIncludingLibraryTitle("/sites/team/Other/a.txt", "/Shared Documents", "Documents", toOneDrive, string.Empty));
        }

        [Fact]
        public void The_documents_path_names_the_libraries_to_export_without_regard_to_case_and_reports_the_missing_ones()
        {
            // "Site Assets" is not named in the selection below, so it shows which libraries are
            // left out.
            var libraries = new List<InternalSharePointList>
            {
                new InternalSharePointList { Title = "Documents" },
                new InternalSharePointList { Title = "Archive" },
                new InternalSharePointList { Title = "Site Assets" }
            };

            // Names are separated by semicolons, trimmed and matched without regard to case.
            var chosen = OneDriveHelper.LibrariesToProcess(" archive ;documents;Old Stuff", libraries, out var notFound);

            // Results follow the order of the library list, not the order of the names: "archive"
            // is listed first but comes second.
            Assert.Equal(new[] { "Documents", "Archive" }, chosen.Select(l => l.Title));
            // The missing name is reported trimmed and in lower case.
            Assert.Equal("Unable to locate SharePoint library: old stuff", notFound);

            // An empty selection chooses every library and reports nothing missing.
            Assert.Equal(3, OneDriveHelper.LibrariesToProcess(string.Empty, libraries, out notFound).Count);
            Assert.Equal(string.Empty, notFound);
        }

        [Fact]
        public void The_admin_site_is_found_from_the_tenant_domain()
        {
            // The first label of the domain gets "-admin" under sharepoint.com, so an
            // onmicrosoft.com domain and a custom domain with the same first label give the same
            // URL.
            Assert.Equal("https://contoso-admin.sharepoint.com", OneDriveHelper.GetCheckSharePointAdminUrl("contoso.onmicrosoft.com", false));
            Assert.Equal("https://contoso-admin.sharepoint.com", OneDriveHelper.GetCheckSharePointAdminUrl("contoso.com", false));
        }
    }
}
