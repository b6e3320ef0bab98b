using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Attributes;
using MelveVia.Migrate.Migration.MigrationProcess;
using Xunit;
using GrpcEnums = MelveVia.Grpc.Common.Models.Enums;
using ProtoEnums = MelveVia.Grpc.Proto.Enums;

namespace MelveVia.Tests.Core
{
    // The enums carry other spellings as alias members, so ToString() of a value may give any of
    // its names; what is read by name must still come from the member that carries it.
    public class EnumConversionTests
    {
        // The settings file and the web API store a platform by its name; the worker's
        // MigrationRunner then picks the exporter by the names in its switch.
        [Theory]
        [InlineData("FileSystem", MigrationPlatformExport.DiskImport)]
        [InlineData("GoogleAppsMigration", MigrationPlatformExport.Google)]
        [InlineData("Pst", MigrationPlatformExport.PST)]
        [InlineData("MailArchive", MigrationPlatformExport.LegacyFileArchiveExport)]
        [InlineData("DummyPlatform", MigrationPlatformExport.DummyArchiveExport)]
        [InlineData("BackupGoogleCloudStorage", MigrationPlatformExport.GoogleStorageBackupExport)]
        [InlineData("SharePoint2013", MigrationPlatformExport.SharePointExport)]
        public void Stored_platform_names_reach_the_worker_exporter_cases(string stored, MigrationPlatformExport runnerCase)
        {
            Assert.Equal(runnerCase, Enum.Parse<MigrationPlatformExport>(stored));
            Assert.False(PlatformVersionHelper.IsExchangeWSExportPlatform(runnerCase));
        }

        [Fact]
        public void Descriptions_and_attributes_come_from_the_member_that_carries_them()
        {
            Assert.Equal("File System", MigrationPlatformExport.DiskImport.GetDescription());
            Assert.Equal("Box", EnumNameConverter.GetDescription(typeof(MigrationPlatformExport), MigrationPlatformExport.BoxImport));
            Assert.Equal("/Content/icons/gmail-hi.png", MigrationPlatformExport.Google.ReadEnumAttribute<PlatformIconAttribute>().IconUrl);
            Assert.Equal("Shared drive", UserType.SharedDrive.GetDescription());
            Assert.Equal("User", UserType.Mailbox.GetDescription());
            Assert.Equal("Warning", GrpcEnums.ResultStatus.SuccessWithWarnings.GetDescription());
            // A value with no description gives its first declared name, never an alias.
            Assert.Equal("Unknown", MigrationPlatformExport.None.GetDescription());
        }

        [Fact]
        public void Conversion_by_name_finds_the_spelling_the_target_enum_knows()
        {
            Assert.Equal(ProtoEnums.ResultStatus.Stopped, GrpcEnums.ResultStatus.Terminate.ConvertEnum<ProtoEnums.ResultStatus>());
            Assert.Equal(ProtoEnums.ResultStatus.NonFatalErrors, GrpcEnums.ResultStatus.Warning.ConvertEnum<ProtoEnums.ResultStatus>());
            Assert.Throws<ArgumentException>(() => GrpcEnums.ResultStatus.Aborted.ConvertEnum<ProtoEnums.ResultStatus>());
        }

        // The service turns a worker's process state into the user's migration state.
        [Fact]
        public void Process_states_map_to_the_migration_states_the_statistics_compare_against()
        {
            Assert.Equal(MigrationState.Success, GrpcEnums.MigrationProcessState.Completed.ToMigrationState());
            Assert.Equal(MigrationState.Failed, GrpcEnums.MigrationProcessState.Failed.ToMigrationState());
            Assert.Equal(MigrationState.Waiting, GrpcEnums.MigrationProcessState.Running.ToMigrationState());
            Assert.Equal(MigrationState.Analysis, GrpcEnums.MigrationProcessState.Analysis.ToMigrationState());
            Assert.Equal(MigrationState.None, GrpcEnums.MigrationProcessState.Queueing.ToMigrationState());
        }
    }
}
