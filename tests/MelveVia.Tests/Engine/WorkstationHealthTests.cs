using System;
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth;
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Interface;
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Models;
using Xunit;

namespace MelveVia.Tests.Engine
{
    // The workstation health snapshot (020). WMI and the registry exist only on Windows, so the
    // snapshot is taken here over readers that answer from memory; what is checked is how the
    // snapshot is put together and how a model read is refused or falls back.
    public class WorkstationHealthTests
    {
        private sealed class Readers : IWmiReader, IAppsReader, IDiskReader
        {
            public List<string> PatternsAsked;

            public T Read<T>() where T : new() => typeof(T) == typeof(GpuInfoModel) ? default : new T();

            public List<InstalledAppInfoModel> Read(List<string> appTags)
            {
                PatternsAsked = appTags;
                return new List<InstalledAppInfoModel> { new() { DisplayName = "Office" } };
            }

            List<InstalledAppInfoModel> ISystemInfoReader<List<InstalledAppInfoModel>>.Read() => throw new InvalidOperationException("the snapshot reads the apps by pattern");

            List<LogicalDriveInfoModel> ISystemInfoReader<List<LogicalDriveInfoModel>>.Read() => new() { new() { Label = "C:\\", IsSystem = true } };
        }

        public sealed class ModelWithoutClass
        {
            public string Name { get; set; }
        }

        [Fact]
        public void The_snapshot_gathers_every_part_and_passes_a_failed_part_on_as_missing()
        {
            var readers = new Readers();
            var reader = new WorkstationHealthReader(readers, readers, readers) { InstalledApplicationPatterns = new List<string> { "office" } };

            var snapshot = reader.Read();

            Assert.NotNull(snapshot.Cpu);
            Assert.NotNull(snapshot.Os);
            Assert.NotNull(snapshot.TimeZone);
            Assert.NotNull(snapshot.ComputerSystem);
            Assert.NotNull(snapshot.PhysicalMemory);
            Assert.Null(snapshot.Gpu);
            Assert.Equal(new[] { "office" }, readers.PatternsAsked);
            Assert.Equal("Office", Assert.Single(snapshot.InstalledApps).DisplayName);
            Assert.True(Assert.Single(snapshot.Drives).IsSystem);
        }

        [Fact]
        public void A_model_without_a_wmi_class_is_refused_and_an_unreadable_class_gives_no_model()
        {
            var wmi = new WmiReader();
            Assert.Throws<ArgumentException>(() => wmi.Read<ModelWithoutClass>());

            if (!OperatingSystem.IsWindows())
            {
                // No WMI here: the read fails inside and the part comes back missing instead of throwing.
                Assert.Null(wmi.Read<CpuInfoModel>());
            }
        }
    }
}
