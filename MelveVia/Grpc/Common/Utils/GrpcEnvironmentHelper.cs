/*
 * Sets this process's GRPC_DNS_RESOLVER variable so gRPC resolves hostnames with its native DNS
 * resolver.
 */
using System;

namespace MelveVia.Grpc.Common.Utils
{
    public static class GrpcEnvironmentHelper
    {
        public static void SetDnsResolver()
        {
            Environment.SetEnvironmentVariable("GRPC_DNS_RESOLVER", "native");
        }
    }
}
