/*
 * Holds the manifest path, site URL and list id that IManifestReader.SaveManifest takes.
 */
using System;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface IManifestReaderOptions
    {
        string ManifestPath { get; set; }

        string SiteUrl { get; set; }

        Guid ListId { get; set; }
    }
}
