/*
 * Extra detail for one test result: domain, information type, and whether MFA is enabled and an
 * app password is set.
 */
using System;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models.TestConnection
{
    [Serializable]
    public class TestExtraInformationModel
    {
        public string Domain { get; set; }

        public InformationType InformationType { get; set; }

        public bool MfaEnabled { get; set; }

        public bool AppPasswordSet { get; set; }
    }
}
