/*
 * Returns the TaskId of a started test.
 */
using System;

namespace MelveVia.Grpc.Common.Models.TestConnection
{
    [Serializable]
    public class TestStartModel
    {
        public string TaskId { get; set; }
    }
}
