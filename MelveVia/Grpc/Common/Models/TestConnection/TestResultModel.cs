/*
 * One entry in a connection test's results: numeric id, name, status, message and extra
 * information that may be null.
 */
using System;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models.TestConnection
{
    [Serializable]
    public class TestResultModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public TestConnectionStatus Status { get; set; }

        public string Message { get; set; }

        public TestExtraInformationModel ExtraInformation { get; set; }
    }
}
