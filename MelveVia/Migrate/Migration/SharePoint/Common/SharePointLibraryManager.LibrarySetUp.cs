using System;
using System.Linq;
using System.Security;
using MelveVia.Migrate.Migration.Core.InternalObjects;

namespace MelveVia.Migrate.Migration.SharePoint.Common
{
    using MelveVia.Migrate.Migration.Core;

    /// <summary>
    /// The library set-up half: finds or creates the destination library and makes sure the fields
    /// the import writes exist in it.
    /// </summary>
    public partial class SharePointLibraryManager
    {
        /// <summary>
        /// Returns the destination library of the user: a Teams user's renamed library, else the
        /// library of the source's name (or the team site's default title), created when the site
        /// does not have it yet.
        /// </summary>
        public InternalSharePointList SetUpLibrary(SharePointDocumentLibrary libraryIdTitle, string teamSiteDocumentLibraryTitle)
        {
            MelveVia.Migrate.Common.ThrowIf.Argument.IsNull(libraryIdTitle, nameof(libraryIdTitle));

            var renamedLibrary = this.ChangeDocumentNameCheckNameTitleRename();
            if (renamedLibrary != null)
            {
                return renamedLibrary;
            }

            var title = this.FindSelectedAny(libraryIdTitle, teamSiteDocumentLibraryTitle);
            var library = this.SiteLists.Values.FirstOrDefault(list => title.Equals(list.Title, StringComparison.OrdinalIgnoreCase));
            if (library != null || libraryIdTitle.IsOffice365Group)
            {
                return library;
            }

            Log.Debug("Creating library {0} in {1}", title, this.siteUrl);
            library = this.oneDriveCsom.CreateDocumentLibrary(this.siteUrl, title, true, true);
            this.SiteLists[library.Id] = library;
            return library;
        }

        /// <summary>
        /// Creates a source list's custom field in the destination library unless a field of that
        /// internal name or id is there, and records its display name.
        /// </summary>
        public void CheckCreateCustomField(Guid documentListUniqueId, InternalSharePointListField internalSharePointListField)
        {
            MelveVia.Migrate.Common.ThrowIf.Argument.IsNull(internalSharePointListField, nameof(internalSharePointListField));

            var name = internalSharePointListField.Name;
            if (string.IsNullOrEmpty(name) || this.fieldNameType.ContainsKey(name))
            {
                return;
            }

            Guid.TryParse(internalSharePointListField.Id, out var fieldId);
            if (!this.oneDriveCsom.FieldExists(this.siteUrl, documentListUniqueId, name, fieldId))
            {
                var displayName = string.IsNullOrEmpty(internalSharePointListField.DisplayName) ? name : internalSharePointListField.DisplayName;
                var fieldXml = $"<Field ID=\"{{{fieldId}}}\" Name=\"{SecurityElement.Escape(name)}\" StaticName=\"{SecurityElement.Escape(name)}\" " +
                               $"DisplayName=\"{SecurityElement.Escape(displayName)}\" Type=\"{SecurityElement.Escape(internalSharePointListField.Type ?? "Text")}\" " +
                               $"Description=\"{SecurityElement.Escape(internalSharePointListField.Description ?? string.Empty)}\" " +
                               $"ShowInViewForms=\"{SecurityElement.Escape(internalSharePointListField.ShowInViewForms ?? "TRUE")}\" />";
                this.oneDriveCsom.CreateListFieldFromXml(this.siteUrl, displayName, documentListUniqueId, fieldXml, true);
                Log.Debug("Created field {0} in list {1}", name, documentListUniqueId);
            }

            this.fieldNameType[name] = internalSharePointListField.DisplayName ?? name;
        }

        /// <summary>
        /// A field the import writes must be in the list; its absence is logged, since the site
        /// decides its built-in fields.
        /// </summary>
        private void CheckCreateField(string internalName, Guid listUniqueId)
        {
            if (!this.oneDriveCsom.FieldExists(this.siteUrl, listUniqueId, internalName, Guid.Empty))
            {
                Log.Warn("Required field {0} is missing in list {1} of {2}", internalName, listUniqueId, this.siteUrl);
            }
        }
    }
}
