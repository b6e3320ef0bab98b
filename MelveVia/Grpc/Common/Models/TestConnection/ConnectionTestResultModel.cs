/*
 * Outcome of a connection test: its type, completion flag, overall Status, per-test results and a
 * TestNotFound flag.
 */
using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models.TestConnection
{
    [Serializable]
    public class ConnectionTestResultModel
    {
        public TestConnnectionType TestConnectionType { get; set; }

        public bool Completed { get; set; }

        public Status Status { get; set; }

        /// <summary>
        /// Has no default, so it is null until assigned.
        /// </summary>
        public List<TestResultModel> Results { get; set; }

        public bool TestNotFound { get; set; }
    }
}
