using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using NLog;

namespace MelveVia.Migrate.Migration.SharePoint.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using MelveVia.Migrate.Migration.SharePoint.Common.Interfaces;

    /// <summary>
    /// Creates the SharePoint library
    /// </summary>
    public partial class SharePointLibraryManager : ISharePointLibraryManager
    {
        /// <summary>
        /// The log object
        /// </summary>
        private static readonly Logger Log = LogManager.GetLogger(LogNames.Log);

        /// <summary>
        /// The CSOM interface.
        /// </summary>
        private readonly IOneDriveCsom oneDriveCsom;

        /// <summary>
        /// The user migration configuration
        /// </summary>
        private readonly UserConfiguration userConfiguration;

        /// <summary>
        /// The user Statistics
        /// </summary>
        private readonly IUserStatistics userStatistics;

        /// <summary>
        /// The configuration
        /// </summary>
        private readonly Configuration configuration;

        /// <summary>
        /// The source url
        /// </summary>
        private string siteUrl;
        
        /// <summary>
        /// Gets the dictionary internal name and the actual field display name
        /// </summary>
        private readonly Dictionary<string, string> fieldNameType;

        /// <summary>
        /// Initializes a new instance of the <see cref="SharePointLibraryManager"/> class.
        /// </summary>
        /// <param name="configuration">
        /// The user Configuration. 
        /// </param>
        /// <param name="userStatistics">
        /// The user Statistics. 
        /// </param>
        /// <param name="userConfiguration">
        /// The user Configuration. 
        /// </param>
        /// <param name="oneDriveCsom">
        /// The One Drive Csom. 
        /// </param>
        public SharePointLibraryManager(Configuration configuration, IUserStatistics userStatistics, UserConfiguration userConfiguration, IOneDriveCsom oneDriveCsom)
        {
            this.configuration = configuration;
            this.userStatistics = userStatistics;
            this.userConfiguration = userConfiguration;
            this.oneDriveCsom = oneDriveCsom;
            this.fieldNameType = new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets the dictionary internal name and the actual field display name
        /// </summary>
        public Dictionary<string, string> FieldNameType
        {
            get
            {
                return this.fieldNameType;
            }
        }

        /// <summary>
        /// Gets the site lists.
        /// </summary>
        public Dictionary<Guid, InternalSharePointList> SiteLists { get; } = new Dictionary<Guid, InternalSharePointList>();

        /// <summary>
        /// Checks if the server haw required fields
        /// </summary>
        /// <param name="listUniqueId">
        /// The list unique id. 
        /// </param>
        public void CheckCreateRequiredFields(Guid listUniqueId)
        {
            // Each field is checked in turn for the same list; the order matches the calls below.
            this.CheckCreateField("Title", listUniqueId);
            this.CheckCreateField("Modified", listUniqueId);
            this.CheckCreateField("Created", listUniqueId);
            this.CheckCreateField("Author", listUniqueId);
        }

        /// <summary>
        /// Gets the list unique id.
        /// </summary>
        /// <param name="isSitesMigration">
        /// The is sites migration.
        /// </param>
        /// <param name="libraryTitle">
        /// The library name. 
        /// </param>
        /// <returns>
        /// The <see cref="InternalSharePointList"/> . 
        /// </returns>
        public InternalSharePointList GetListUniqueId(bool isSitesMigration, string libraryTitle)
        {
            string libraryTitleA = libraryTitle;
            // With isSitesMigration the library is matched by exact, case-sensitive title;
            // otherwise the first list whose entity type name is "ListItem" is taken and
            // libraryTitle is ignored. A list with a null Title throws here in the title branch.
            InternalSharePointList list = isSitesMigration ? this.SiteLists.FirstOrDefault(pair => pair.Value.Title.Equals(libraryTitleA)).Value : this.SiteLists.FirstOrDefault(pair => pair.Value.EntityTypeName != null && pair.Value.EntityTypeName.Equals("ListItem")).Value;
            if (list != null)
            {
                return list;
            }

            // The warning lists every loaded title so a failed lookup shows what was available;
            // the method then always throws, so callers never get null.
            Log.Warn("Could not find library {0} default will be created. Available libraries in {1}", libraryTitleA, string.Join(", ", this.SiteLists.Select(pair => pair.Value?.Title)));
            throw new Exception($@"Could not find library {libraryTitleA} listsPath has not been created, will not open metadata file");
        }

        public InternalSharePointList GetListUniqueIdByTitle(string libraryTitle)
        {
            // Unlike GetListUniqueId, the title match here ignores case, and a null libraryTitle
            // throws before any list is compared.
            var folder =  SiteLists.FirstOrDefault(pair => libraryTitle.Equals(pair.Value.Title, StringComparison.OrdinalIgnoreCase)).Value;
            if (folder == null)
            {
                throw new Exception(@"Could not find library, listsPath has not been created, will not open metadata file");
            }

            return folder;
        }

        /// <summary>
        /// Initialises the site lists
        /// </summary>
        /// <param name="siteUrl">
        /// The site Url. 
        /// </param>
        public void Initialise(string siteUrl)
        {
            MelveVia.Migrate.Common.ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
            this.siteUrl = siteUrl;

            // Lists already loaded by Id are kept, so calling Initialise again for another site
            // adds to SiteLists and never replaces or removes entries.
            foreach (var item in this.oneDriveCsom.ReadListProperties(this.siteUrl, true, true))
            {
                if (!this.SiteLists.ContainsKey(item.Id))
                {
                    this.SiteLists.Add(item.Id, item);
                }
            }
        }

        /// <summary>
        /// The find selected any.
        /// </summary>
        /// <param name="document">
        /// The document.
        /// </param>
        /// <param name="defaultTitle">
        /// The default title.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private string FindSelectedAny(SharePointDocumentLibrary document, string defaultTitle)
        {
            // A default library keeps its own name for MySite users; for all other user types the
            // caller's default title is used instead.
            if (document.IsDefault && this.userConfiguration.ObjectType != Core.UserType.MySite)
            {
                return defaultTitle;
            }

            return document.Name;
        }

        /// <summary>
        /// The change document name check name title rename.
        /// </summary>
        /// <returns>
        /// The <see cref="InternalSharePointList"/>.
        /// </returns>
        /// <exception cref="Exception">
        /// </exception>
        private InternalSharePointList ChangeDocumentNameCheckNameTitleRename()
        {
            // Empty entries are dropped, so "Docs;" counts as one path. Only a Teams user with
            // exactly one path gets a lookup; everything else returns null.
            string[] filesLibraryName = this.userConfiguration.DocumentsPath.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            if (filesLibraryName.Length != 1 || this.userConfiguration.ObjectType != Core.UserType.Teams)
            {
                return null;
            }

            // Find the new library by it's title
            var value = this.SiteLists.FirstOrDefault(pair => this.userConfiguration.GivenName.Equals(pair.Value.Title, StringComparison.InvariantCultureIgnoreCase)).Value;
            if (value == null)
            {
                throw new Exception($"The library {this.userConfiguration.GivenName} does not exists, please create it");
            }

            return value;
        }
    }
}
