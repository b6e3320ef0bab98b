namespace MelveVia.Grpc.Common.Models.Enums;

/// <summary>
/// The explicit values are fixed; keep them when adding members.
/// </summary>
public enum ParallelMigrationType
{
    All            = 0,
    Documents      = 1,
    AllExceptDocuments = 2,
    LinksParser    = 3,
}
