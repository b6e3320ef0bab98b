using System.IO;
using System.Xml.Serialization;
using MelveVia.Migrate.Migration.SharePoint.DeploymentExportSettings;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi;
using Xunit;

namespace MelveVia.Tests.SharePoint
{
    // Building a Migration API export package: its export settings name the site and the source
    // type with all security, and leave out the members that SharePoint fills in itself.
    public class ManifestBuildingTests
    {
        [Fact]
        public void Export_settings_carry_the_site_and_source_and_leave_out_the_detailed_source()
        {
            var builder = new MigrationApiManifestBuilder(null, 1024, 10);

            using var stream = builder.ExportSettings(new MigrationApiExportSettings("DetailedSource", "List") { SiteUrl = "https://contoso.test/sites/team" });
            var settings = (SPExportSettings)new XmlSerializer(typeof(SPExportSettings)).Deserialize(stream);

            Assert.Equal("https://contoso.test/sites/team", settings.SiteUrl);
            Assert.Equal("DetailedSource", settings.SourceType);
            Assert.Equal(SPIncludeSecurity.All, settings.IncludeSecurity);
            Assert.Null(settings.DetailedSource);
        }
    }
}
