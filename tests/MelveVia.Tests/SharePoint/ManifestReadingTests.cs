/*
 * Checks ManifestReaderBase against a Migration API manifest and a user and group map, each
 * written to a temporary folder that belongs to one test instance. CountingReader overrides the
 * hook that receives the parsed SPObjects. It tallies each kind in the base class's counters and
 * tracks the highest list item IntId, which GetMaxListItemId returns. The public
 * SaveManifest(options) reads the file named by ManifestPath and passes its objects to that hook.
 * When the reader is built to delete downloaded files, the file is removed even if parsing fails.
 * SaveDeploymentUserGroupMap turns a serialized map into user and group collections and also
 * removes its file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.SharePoint.DeploymentManifest;
using MelveVia.Migrate.Migration.SharePoint.DeploymentUserGroup;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.ManifestReader;
using Xunit;

namespace MelveVia.Tests.SharePoint
{
    // Reading a Migration API export package: the SPObject elements of its manifest with their
    // metadata (file properties, list item fields, versions), and its user and group map. The
    // downloaded files are removed after reading unless the reader keeps them.
    public class ManifestReadingTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test has its own folder, which
        /// Dispose deletes recursively.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("sp-manifest-").FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// Only ManifestPath is set by these tests; SiteUrl and ListId keep their defaults.
        /// </summary>
        private sealed class Options : IManifestReaderOptions
        {
            public string ManifestPath { get; set; }
            public string SiteUrl { get; set; }
            public Guid ListId { get; set; }
        }

        // Counts what the manifest holds, as the export reader does, and keeps the objects.
        private sealed class CountingReader : ManifestReaderBase
        {
            /// <summary>
            /// Objects keep manifest order, which is checked against the SPObject ids.
            /// </summary>
            public readonly List<SPGenericObject> Objects = new List<SPGenericObject>();

            /// <summary>
            /// Every reader gets a default Configuration and the same site name; only the delete
            /// flag differs between tests.
            /// </summary>
            public CountingReader(bool deleteDownloadedFiles) : base(new Configuration(), "site@contoso.test", deleteDownloadedFiles)
            {
            }

            /// <summary>
            /// Each object is added before the switch, so a kind the switch does not list is still
            /// kept but adds to no counter.
            /// </summary>
            protected override void SaveManifest(IEnumerable<SPGenericObject> spGenericObjects, IManifestReaderOptions options)
            {
                foreach (var spObject in spGenericObjects)
                {
                    Objects.Add(spObject);
                    // The cases match on the runtime type of Item, and each raises the matching
                    // base counter.
                    switch (spObject.Item)
                    {
                        case SPDocumentLibrary:
                            DocumentLibrary++;
                            break;
                        case SPFolder:
                            Folders++;
                            break;
                        case SPFile:
                            Files++;
                            break;
                        case SPListItem item:
                            ListItems++;
                            // Keeps the largest IntId seen: with list items 4 then 3, it ends at
                            // 4.
                            _listItemId = Math.Max(_listItemId, item.IntId);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Holds five SPObjects in the migration namespace: a library, a folder, a file, and two
        /// list items. The file has one property, one earlier version and an extra Size attribute.
        /// The list items belong to the file (IntId 4) and the folder (IntId 3).
        /// </summary>
        private const string Manifest = @"<?xml version=""1.0"" encoding=""utf-8""?>
<SPObjects xmlns=""http://schemas.microsoft.com/sharepoint/2009/05/migration"">
  <SPObject Id=""a1"" ObjectType=""SPDocumentLibrary"" Url=""/sites/x/Shared Documents"">
    <DocumentLibrary Id=""a1"" Title=""Documents"" RootFolderUrl=""Shared Documents"" EnableVersioning=""true"" />
  </SPObject>
  <SPObject Id=""f1"" ObjectType=""SPFolder"" ParentId=""a1"" Url=""/sites/x/Shared Documents/Plans"">
    <Folder Id=""f1"" Name=""Plans"" Url=""Shared Documents/Plans"" ListItemIntId=""3"" TimeCreated=""2023-04-01T08:00:00"" />
  </SPObject>
  <SPObject Id=""d1"" ObjectType=""SPFile"" ParentId=""f1"">
    <File Id=""d1"" Name=""budget.xlsx"" Url=""Shared Documents/Plans/budget.xlsx"" ListItemIntId=""4"" Version=""2.0"" Author=""7"" Size=""2048"">
      <Properties>
        <Property Name=""vti_title"" Value=""Budget 2024"" />
      </Properties>
      <Versions>
        <File Id=""d1v1"" Name=""budget.xlsx"" Version=""1.0"" CheckinComment=""first"" />
      </Versions>
    </File>
  </SPObject>
  <SPObject Id=""i4"" ObjectType=""SPListItem"" ParentId=""a1"">
    <ListItem Id=""i4"" IntId=""4"" Name=""budget.xlsx"" DocType=""File"" ModerationStatus=""Approved"">
      <Fields>
        <Field Name=""Title"" Value=""Budget 2024"" />
        <Field Name=""Owner"" Value=""7;#Ann"" />
      </Fields>
    </ListItem>
  </SPObject>
  <SPObject Id=""i3"" ObjectType=""SPListItem"" ParentId=""a1"">
    <ListItem Id=""i3"" IntId=""3"" Name=""Plans"" DocType=""Folder"" />
  </SPObject>
</SPObjects>";

        /// <summary>
        /// Writes the content into this test's folder and returns the full path for ManifestPath.
        /// </summary>
        private string Write(string name, string content)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void Every_SPObject_of_the_manifest_is_read_with_its_metadata_and_counted()
        {
            var reader = new CountingReader(deleteDownloadedFiles: false);
            var path = Write("Manifest.xml", Manifest);

            // The public overload parses the file and reaches the overridden hook.
            reader.SaveManifest(new Options { ManifestPath = path });

            // Total matches the five SPObjects, one library, one folder, one file and two list
            // items.
            Assert.Equal((1, 1, 1, 2, 5), (reader.DocumentLibrary, reader.Folders, reader.Files, reader.ListItems, reader.Total));
            // The higher of the two list item IntIds, 4 and 3.
            Assert.Equal(4, reader.GetMaxListItemId());
            Assert.Equal(new[] { "a1", "f1", "d1", "i4", "i3" }, reader.Objects.Select(o => o.Id));
            Assert.Equal(SPObjectType.SPFolder, reader.Objects[1].ObjectType);

            var folder = (SPFolder)reader.Objects[1].Item;
            // The folder's ListItemIntId of 3 ties it to list item i3.
            Assert.Equal(("Plans", 3, new DateTime(2023, 4, 1, 8, 0, 0)), (folder.Name, folder.ListItemIntId, folder.TimeCreated));

            var file = (SPFile)reader.Objects[2].Item;
            // Author stays the string "7", not a resolved name.
            Assert.Equal(("budget.xlsx", "2.0", "7"), (file.Name, file.Version, file.Author));
            Assert.Equal(("vti_title", "Budget 2024"), (file.Properties.Single().Name, file.Properties.Single().Value));
            Assert.Equal(("1.0", "first"), (file.Versions.Single().Version, file.Versions.Single().CheckinComment));
            // Attributes the schema leaves open are kept rather than dropped.
            Assert.Equal(("Size", "2048"), (file.AnyAttr.Single().Name, file.AnyAttr.Single().Value));

            var item = (SPListItem)reader.Objects[3].Item;
            Assert.Equal((ListItemDocType.File, SPModerationStatusType.Approved), (item.DocType, item.ModerationStatus));
            // Fields sit in the item's Items collection as an SPFieldCollection, and the lookup
            // value "7;#Ann" is kept exactly as written.
            var fields = item.Items.OfType<SPFieldCollection>().Single().Field;
            Assert.Equal(new[] { ("Title", "Budget 2024"), ("Owner", "7;#Ann") }, fields.Select(f => (f.Name, f.Value)));

            // With deleteDownloadedFiles false, the manifest stays on disk.
            Assert.True(File.Exists(path));
        }

        [Fact]
        public void A_manifest_is_removed_after_reading_even_when_it_cannot_be_read()
        {
            // With deletion on, the file goes whether or not it parses.
            var reader = new CountingReader(deleteDownloadedFiles: true);
            var good = Write("Manifest.xml", Manifest);
            reader.SaveManifest(new Options { ManifestPath = good });
            Assert.False(File.Exists(good));

            // A truncated document makes reading throw, yet the file is still removed.
            var broken = Write("Broken.xml", "<SPObjects><SPObject Id=");
            Assert.ThrowsAny<Exception>(() => reader.SaveManifest(new Options { ManifestPath = broken }));
            Assert.False(File.Exists(broken));

            // An empty ManifestPath is rejected with ArgumentException rather than skipped.
            Assert.Throws<ArgumentException>(() => reader.SaveManifest(new Options { ManifestPath = "" }));
        }

        [Fact]
        public void The_user_and_group_map_becomes_the_site_users_and_groups()
        {
            // Two users, one a domain group with no email, and two groups, one listing both users
            // and one with no Member array.
            var written = new MelveVia.Migrate.Migration.SharePoint.DeploymentUserGroup.DeploymentUserGroupMap
            {
                Users = new[]
                {
                    new DeploymentUser { Id = 7, Name = "Ann", Login = "i:0#.f|membership|ann@contoso.test", Email = "ann@contoso.test", IsSiteAdmin = true },
                    new DeploymentUser { Id = 9, Name = "Everyone", Login = "c:0(.s|true", IsDomainGroup = true },
                },
                Groups = new[]
                {
                    new DeploymentGroup { Id = 12, Name = "Site Members", Description = "Members", Member = new[] { new DeploymentGroupMember { UserId = 7 }, new DeploymentGroupMember { UserId = 9 } } },
                    new DeploymentGroup { Id = 13, Name = "Site Visitors" },
                }
            };
            var path = Path.Combine(_folder, "UserGroup.xml");
            using (var stream = File.Create(path))
            {
                // XmlSerializer writes the map with its schema namespace, which the next line
                // checks is present.
                new XmlSerializer(written.GetType()).Serialize(stream, written);
            }

            Assert.Contains("urn:deployment-usergroupmap-schema", File.ReadAllText(path));

            // Reading also deletes the file, since this reader was built with deletion on.
            var map = new CountingReader(deleteDownloadedFiles: true).SaveDeploymentUserGroupMap(path);

            Assert.False(File.Exists(path));
            // Name becomes Title and the two flags carry over; the domain group's missing Email
            // stays null.
            Assert.Equal(new[] { (7, "Ann", "ann@contoso.test", true, false), (9, "Everyone", null, false, true) },
                map.UserCollection.Select(u => (u.Id, u.Title, u.Email, u.IsSiteAdmin, u.IsDomainGroup)));
            Assert.Equal("i:0#.f|membership|ann@contoso.test", map.UserCollection[0].LoginName);
            // Group members come back as user ids, in the order they were listed.
            Assert.Equal(new[] { 7, 9 }, map.GroupCollection[0].Members);
            Assert.Equal(("Site Members", "Members"), (map.GroupCollection[0].Title, map.GroupCollection[0].Description));
            // A group with no Member array yields an empty member list, not null.
            Assert.Empty(map.GroupCollection[1].Members);
        }
    }
}
