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

    // Values that callers name and that had no member of their own.
    CmNonSp = 4,
    Contact = 5,
    Mailbox = 6,
    GlobalMetadata = 7,
    RegularContent = 8,
    Metadata = 9,

    // Other spellings that callers use for the values above.
    None = All,
    Full = All,
    Primary = All,
    NotParallel = All,
    GoogleStorage = Documents,
    Document = Documents,
    Sp = Documents,
    MainFolder = AllExceptDocuments,
    PIM = AllExceptDocuments,
    NonCm = AllExceptDocuments,
    AzureStorage = LinksParser,
    LinkParser = LinksParser,
}
