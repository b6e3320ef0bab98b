/*
 * Base for readers of a migration package. It reads the user and group map and the main manifest
 * from local files, and passes the manifest's SPObject elements to the abstract SaveManifest
 * overload that subclasses implement. It also exposes per-kind object counts whose setters are
 * protected for subclasses. Both read methods delete their input file afterwards, even when
 * reading fails, unless the reader was built with deleteDownloadedFiles set to false.
 */
using MelveVia.Migrate.Common;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using MelveVia.Migrate.Common.Extensions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint;
using MelveVia.Migrate.Migration.SharePoint.DeploymentManifest;
using MelveVia.Migrate.Migration.SharePoint.DeploymentUserGroup;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using OneDriveGroupCollection = global::MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.OneDriveGroupCollection;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.ManifestReader
{
    public abstract class ManifestReaderBase : IManifestReader
    {
        protected readonly Configuration Configuration;
        protected readonly string ImportName;
        /// <summary>
        /// Returned by GetMaxListItemId. It starts at 0 and is changed only in subclasses, since
        /// this class never assigns it.
        /// </summary>
        protected int _listItemId;
        /// <summary>
        /// When true, the finally blocks of both read methods remove the input file.
        /// </summary>
        private readonly bool _deleteDownloadedFiles;
        private int _documentLibrary;
        private int _files;
        private int _folders;
        private int _listItems;
        private int _lists;

        protected ManifestReaderBase(Configuration configuration, string importName, bool deleteDownloadedFiles = true)
        {
            ThrowIf.Argument.IsNull(configuration);
            ThrowIf.Argument.IsEmpty(importName);
            ImportName = importName;
            Configuration = configuration;
            _deleteDownloadedFiles = deleteDownloadedFiles;
        }

        public int DocumentLibrary
        {
            get
            {
                return _documentLibrary;
            }
            protected set
            {
                _documentLibrary = value;
            }
        }

        public int Files
        {
            get
            {
                return _files;
            }
            protected set
            {
                _files = value;
            }
        }

        public int Folders
        {
            get
            {
                return _folders;
            }
            protected set
            {
                _folders = value;
            }
        }

        public int ListItems
        {
            get
            {
                return _listItems;
            }
            protected set
            {
                _listItems = value;
            }
        }

        public int Lists
        {
            get
            {
                return _lists;
            }
            protected set
            {
                _lists = value;
            }
        }

        public int Total
        {
            get
            {
                // The sum of the five counts: for example, 1 library, 10 files, 3 folders, 0 list
                // items and 2 lists give 16.
                return DocumentLibrary + Files + Folders + ListItems + Lists;
            }
        }

        public int GetMaxListItemId()
        {
            return _listItemId;
        }

        /// <summary>
        /// Deserializes the DeploymentUserGroup XML map and converts each group and user into the
        /// Microsoft model's result types, collected into one DeploymentUserGroupMap. Malformed XML
        /// makes XmlSerializer throw InvalidOperationException.
        /// </summary>
        public MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.DeploymentUserGroupMap? SaveDeploymentUserGroupMap(string deploymentUserGroupMapPath)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(MelveVia.Migrate.Migration.SharePoint.DeploymentUserGroup.DeploymentUserGroupMap));

                // FileMode.Open throws when the file does not exist; the finally block still runs
                // and tries to delete the path.
                using (var stream = new FileStream(deploymentUserGroupMapPath, FileMode.Open))
                {
                    // Returns null when the root element does not deserialize to the expected map
                    // type.
                    if (serializer.Deserialize(stream) is not MelveVia.Migrate.Migration.SharePoint.DeploymentUserGroup.DeploymentUserGroupMap o365DeploymentUserGroupMap)
                    {
                        return null;
                    }

                    var deploymentUserGroupMap = new MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.DeploymentUserGroupMap();
                    // A group with no member list gets an empty list instead of null. Members are
                    // kept as user ids only.
                    List<OneDriveGroupCollection.Result> groups = o365DeploymentUserGroupMap.Groups.Select(@group => new OneDriveGroupCollection.Result
                    {
                        Id = @group.Id,
                        Title = @group.Name,
                        Description = @group.Description,
                        Members = @group.Member?.Select(groupMember => groupMember.UserId).ToList() ?? new List<int>(0)
                    }).ToList();

                    deploymentUserGroupMap.GroupCollection = groups;

                    // Users map field by field, with Name becoming Title and Login becoming
                    // LoginName.
                    List<OneDriveUserCollection.Result> users = o365DeploymentUserGroupMap.Users.Select(user => new OneDriveUserCollection.Result
                    {
                        Email = user.Email,
                        Id = user.Id,
                        Title = user.Name,
                        LoginName = user.Login,
                        IsSiteAdmin = user.IsSiteAdmin,
                        IsDomainGroup = user.IsDomainGroup
                    }).ToList();

                    deploymentUserGroupMap.UserCollection = users;

                    return deploymentUserGroupMap;
                }
            }
            finally
            {
                // Runs whether deserialization succeeded, returned null or threw.
                if (_deleteDownloadedFiles)
                {
                    MelveVia.Migrate.Common.SafeFileUtils.RemoveFileSafe(deploymentUserGroupMapPath);
                }
            }
        }

        /// <summary>
        /// Read the main manifest.xml and save its objects.
        /// </summary>
        /// <param name="manifestReaderOptions">The options to deserialize and save the Main manifest.</param>
        public void SaveManifest(IManifestReaderOptions manifestReaderOptions)
        {
            // Both checks run before the try block, so a null options object or an empty path
            // throws without deleting any file.
            ThrowIf.Argument.IsNull(manifestReaderOptions);
            ThrowIf.Argument.IsEmpty(manifestReaderOptions.ManifestPath);

            try
            {
                string filename = manifestReaderOptions.ManifestPath;
                var readerSettings = new XmlReaderSettings();
                // Character checking is off so that the reader does not throw on characters that
                // are not valid in XML.
                readerSettings.CheckCharacters = false;
                using (var reader = XmlReader.Create(filename, readerSettings))
                {
                    // Every SPObject element is read; the reader must stay open while the sequence is
                    // consumed, so SaveManifest runs inside the using block.
                    IEnumerable<SPGenericObject> spGenericObjects = reader.ReadXml<SPGenericObject>("SPObject", "http://schemas.microsoft.com/sharepoint/2009/05/migration");
                    SaveManifest(spGenericObjects, manifestReaderOptions);
                }
            }
            finally
            {
                // The using block has already disposed the reader by the time finally runs, so the
                // file handle is closed before deletion is attempted.
                if (_deleteDownloadedFiles)
                {
                    MelveVia.Migrate.Common.SafeFileUtils.RemoveFileSafe(manifestReaderOptions.ManifestPath);
                }
            }
        }

        /// <summary>
        /// Implementations receive the SPObject sequence while the XML reader is still open and
        /// must finish enumerating it before returning. The counters and _listItemId can only be
        /// changed in subclasses, because this class never sets them.
        /// </summary>
        protected abstract void SaveManifest(IEnumerable<SPGenericObject> spGenericObjects, IManifestReaderOptions manifestReaderOptions);
    }
}
