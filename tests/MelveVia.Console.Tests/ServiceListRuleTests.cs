using System;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using Xunit;

namespace MelveVia.Console.Tests
{
    // How one machine's report becomes its row in the secondary machines list.
    public sealed class ServiceListRuleTests
    {
        [Fact]
        public void ARowTakesTheReportsVersionPrimaryFlagAndUptime()
        {
            var report = new ActiveSecondaryServiceData
            {
                MachineName = "node@" + Environment.MachineName,
                Version = "1.2.3.4",
                StartTime = DateTime.UtcNow - new TimeSpan(1, 2, 5, 30),
                Status = SecondaryServiceStatus.SecondaryServiceStatusOk,
            };

            var row = SecondaryServicesForm.ApplyServiceData(report, null);

            Assert.Equal(new Version(1, 2, 3, 4), row.Version);
            Assert.True(row.IsPrimaryService);
            Assert.Equal("1.02:05", row.Uptime);

            // A version that does not parse is 0.0, so the machine is offered for update; another
            // machine's name is no primary, and the same row is updated in place.
            report.Version = "next";
            report.MachineName = "other";
            Assert.Same(row, SecondaryServicesForm.ApplyServiceData(report, row));
            Assert.Equal(new Version(), row.Version);
            Assert.False(row.IsPrimaryService);
        }
    }
}
