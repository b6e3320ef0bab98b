/*
 * Exercises the Box reader and exporter on canned input. JSON is read through
 * BoxReadJsonConverter, and the BoxEndPoints builders are called directly to compare the URLs they
 * join. Role strings go through the collaboration role mapping. For the platform check, an
 * exporter is created without running its constructor, only its two private base fields are filled
 * by reflection, and then its private check method is invoked.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using MelveVia.Migrate.Migration.Box;
using MelveVia.Migrate.Migration.Box.Exceptions;
using MelveVia.Migrate.Migration.Box.Models;
using MelveVia.Migrate.Migration.Box.Models.Request;
using MelveVia.Migrate.Migration.Core;
using Newtonsoft.Json;
using Xunit;

namespace MelveVia.Tests.Connectors
{
    // The Box export (033) needs the service itself (a JWT token is fetched when a reader is made),
    // so these cover the rules its reader and exporter apply to what the service answers: a folder
    // listing read into typed items, the request addresses with their paging, the collaboration
    // roles, and which destinations a Box export accepts.
    public class BoxReadingTests
    {
        [Fact]
        public void A_folder_listing_is_read_into_files_folders_and_links_by_their_type()
        {
            // The four entries carry the type values file, folder, web_link and collection. The
            // file entry carries a size, hash, parent, path and owner.
            const string listing = @"{""type"":""folder"",""id"":""11"",""name"":""Reports"",
                ""item_collection"":{""total_count"":4,""entries"":[
                  {""type"":""file"",""id"":""21"",""name"":""q1.pdf"",""size"":2048,""sha1"":""abc"",
                   ""parent"":{""type"":""folder"",""id"":""11""},
                   ""path_collection"":{""total_count"":2,""entries"":[{""type"":""folder"",""id"":""0"",""name"":""All Files""},{""type"":""folder"",""id"":""11"",""name"":""Reports""}]},
                   ""owned_by"":{""type"":""user"",""id"":""7"",""login"":""ann@example.test""}},
                  {""type"":""folder"",""id"":""22"",""name"":""Archive"",""has_collaborations"":true},
                  {""type"":""web_link"",""id"":""23"",""name"":""Portal""},
                  {""type"":""collection"",""id"":""24"",""name"":""Favorites""}]}}";

            // The converter is passed in the settings so that each entry is read by its type
            // field. The assertions below show which class each type becomes.
            var folder = JsonConvert.DeserializeObject<BoxFolder>(listing, new JsonSerializerSettings { Converters = new List<JsonConverter> { new BoxReadJsonConverter() } });

            var entries = folder.ItemCollection.Entries;
            var file = Assert.IsType<BoxFile>(entries[0]);
            // Size is a nullable long, hence .Value. The parent id must be 11, the id of the
            // listing folder itself.
            Assert.Equal((BoxType.file, 2048L, "abc", "11"), (file.Type, file.Size.Value, file.Sha1, file.Parent.Id));
            // Path entries keep the listing order, with the root first.
            Assert.Equal(new[] { "All Files", "Reports" }, file.PathCollection.Entries.Select(f => f.Name));
            Assert.Equal("ann@example.test", file.OwnedBy.Login);
            Assert.True(Assert.IsType<BoxFolder>(entries[1]).HasCollaborations);
            Assert.IsType<BoxWebLink>(entries[2]);
            // The collection type has no class of its own here, so it becomes exactly BoxItem and
            // not a subclass.
            Assert.Equal(typeof(BoxItem), entries[3].GetType());
        }

        [Fact]
        public void Request_addresses_carry_their_fields_as_given_and_leave_paging_out_without_a_parameter_list()
        {
            var fields = new NameValueCollection { { "fields", "id,name" }, { "filter_term", "ann@example.test" } };
            // Pairs are joined with & in insertion order. The comma and @ appear as written, not
            // percent-encoded.
            Assert.Equal("https://api.box.com/2.0/folders/11?fields=id,name&filter_term=ann@example.test", BoxEndPoints.FoldersEndpointString("11", fields, null));
            // A key given twice becomes one pair with both values.
            var twice = new NameValueCollection { { "fields", "id" }, { "fields", "name" } };
            // Two values under one key are comma-joined, which gives the same fields=id,name as
            // the single-key form above.
            Assert.Equal("https://api.box.com/2.0/files/21?fields=id,name", BoxEndPoints.FileEndpointString("21", twice, null));

            // Without a parameter collection the paging is left out.
            var paging = new BoxPaging { Limit = 100, Offset = 200 };
            // Paging is passed here, yet the address has no limit or offset because the parameter
            // collection is null.
            Assert.Equal("https://api.box.com/2.0/files/21", BoxEndPoints.FileEndpointString("21", null, paging));
            Assert.Equal("https://api.box.com/2.0/collections/9/items", BoxEndPoints.CollectionItemsEndpointString("9", null, paging));
            // A null folder id leaves the path ending in the bare folders/ segment.
            Assert.Equal("https://api.box.com/2.0/folders/", BoxEndPoints.FoldersEndpointString(null));
            Assert.Equal("https://api.box.com/2.0/folders/11/collaborations", BoxEndPoints.CollaborationsFolderPathEndpoint("11"));
            Assert.Equal("https://api.box.com/2.0/files/21/content", BoxEndPoints.FileDownloadEndpoint("21"));
        }

        [Fact]
        public void Collaboration_roles_become_reading_or_editing_access_and_other_roles_are_refused()
        {
            foreach (var role in new[] { "viewer", "previewer", "uploader", "viewer uploader", "previewer uploader" })
            {
                // All five reading roles, including the space-joined combinations, map to Viewer.
                Assert.Equal(BoxRoles.Viewer, BoxCollaborationRoles.GetAclRole(role));
            }

            Assert.Equal(BoxRoles.CoOwner, BoxCollaborationRoles.GetAclRole("editor"));
            Assert.Equal(BoxRoles.CoOwner, BoxCollaborationRoles.GetAclRole("co-owner"));
            Assert.NotEqual(BoxRoles.Viewer, BoxRoles.CoOwner);
            // Owner is refused, and the match is case-sensitive: "editor" maps to CoOwner while
            // "Editor" throws.
            Assert.Throws<ArgumentException>(() => BoxCollaborationRoles.GetAclRole("owner"));
            Assert.Throws<ArgumentException>(() => BoxCollaborationRoles.GetAclRole("Editor"));
        }

        [Fact]
        public void A_box_export_goes_to_cloud_storage_or_to_exchange_in_one_of_its_two_steps()
        {
            // Check needs only _configuration and _user on the uninitialized exporter. The passing
            // cases below show that the check reads no other state.
            void Check(MigrationPlatformImport target, bool documents, bool sites)
            {
                var configuration = new Configuration(false) { MigrationPlatformImport = target };
                var exporter = (BoxUserExporter)RuntimeHelpers.GetUninitializedObject(typeof(BoxUserExporter));
                var user = new UserConfiguration(configuration) { ExportName = "ann@example.test", ImportName = "ann", ProcessDocuments = documents, ProcessSites = sites };
                typeof(UserExporterBase).GetField("_configuration", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(exporter, configuration);
                typeof(UserExporterBase).GetField("_user", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(exporter, user);
                try
                {
                    // The method takes the user and a second argument, which is given as null
                    // here.
                    typeof(BoxUserExporter).GetMethod("CheckProceedPlatformMigration", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(exporter, new object[] { user, null });
                }
                catch (TargetInvocationException e)
                {
                    // Invoke wraps whatever the method throws. Rethrowing the inner exception lets
                    // Assert.Throws see BoxUserExporterException itself.
                    throw e.InnerException!;
                }
            }

            // Accepted combinations: cloud storage with documents, Office365 with sites only, and
            // no import with documents.
            Check(MigrationPlatformImport.AzureStorage, documents: true, sites: false);
            Check(MigrationPlatformImport.Office365, documents: false, sites: true);
            Check(MigrationPlatformImport.NoImport, documents: true, sites: false);
            // Refused combinations: another storage platform, Office365 with both steps or with
            // neither, and no import with sites.
            Assert.Throws<BoxUserExporterException>(() => Check(MigrationPlatformImport.AmazonStorage, documents: false, sites: false));
            Assert.Throws<BoxUserExporterException>(() => Check(MigrationPlatformImport.Office365, documents: true, sites: true));
            Assert.Throws<BoxUserExporterException>(() => Check(MigrationPlatformImport.Office365, documents: false, sites: false));
            Assert.Throws<BoxUserExporterException>(() => Check(MigrationPlatformImport.NoImport, documents: false, sites: true));
        }
    }
}
