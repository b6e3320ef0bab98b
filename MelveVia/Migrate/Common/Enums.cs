using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Specifies the type of database platform
    /// </summary>
    public enum DatabasePlatform
    {
        /// <summary>
        /// The Description attribute carries the display name for this platform.
        /// </summary>
        [Description("Redis")]Redis,
        [Description("SQLite")]Sqlite,
    }

    /// <summary>
    /// Specifies the type of intermediate mail storage used while writting messages
    /// </summary>
    public enum IntermediateMailStorage
    {
        /// <summary>
        /// Explicit values are set so stored or serialized settings keep their meaning if members
        /// are reordered.
        /// </summary>
        Sqlite = 0,
        EncryptedFile = 1,
        SystemFile = 2,

        Memory = 3,

        // Other spellings that callers use for the values above. The default, Auto_Detect, is the
        // one storage every exporter's and the message store's switches handle: memory.
        Auto_Detect = Memory,
        InMemory = Memory,
        None = Memory,
        BackingFile = EncryptedFile,
        FileTempEncrypted = EncryptedFile,
        Crypto = EncryptedFile,
        File = SystemFile,
        FileTempAutoDelete = SystemFile,
        DirectToDisk = SystemFile,
        Eml = SystemFile,
    }

    /// <summary>
    /// These strings match the short type names that .NET reports through Type.Name, so generic
    /// types carry the backtick arity suffix, for example "List`1".
    /// </summary>
    public static class TypeNames
    {
        public const string TypeNameString = "String";
        public const string TypeNameException = "Exception";
        public const string TypeNameInt32 = "Int32";
        public const string TypeNameInt64 = "Int64";
        public const string TypeNameBoolean = "Boolean";
        /// <summary>
        /// Type.Name for float is "Single", which is why this constant does not read "Float".
        /// </summary>
        public const string TypeNameFloat = "Single";
        public const string TypeNameDouble = "Double";
        public const string TypeNameDateTime = "DateTime";
        public const string TypeNameDateTimeOffset = "DateTimeOffset";
        public const string TypeNameGuid = "Guid";
        public const string TypeNameByteArray = "Byte[]";
        public const string TypeNameList = "List`1";
        public const string TypeNameDictionary = "Dictionary`2";
        public const string TypeNameItemAttachment = "ItemAttachment";
        public const string TypeNameObject = "Object";
    }

    /// <summary>
    /// Explicit values keep persisted hash-type settings stable, and None is last at 4 rather than
    /// 0.
    /// </summary>
    public enum FileHashType
    {
        Md5 = 0,
        Sha1 = 1,
        DropBoxSha256 = 2,
        QuickXor = 3,
        None = 4,
        SHA256 = 5,
        EWSItemId = 6,
        Outlook = 7,
        All = 8,
        MD5 = Md5, md5 = Md5,
        SHA1 = Sha1,
        Dropbox = DropBoxSha256,
        Unknown = None
    }

    /// <summary>
    /// Specifies which debug log level to use when creating a logging file/event.
    /// Off - no logs
    /// Error - logs only the errors
    /// Warning - logs the errors and exceptions
    /// Information - logs the above and extra information
    /// Debug - logs the above and comments for debugging
    /// </summary>
    public enum DebugLevel
    {
        /// <summary>
        /// Each level's number is one higher than the level before, so a threshold check can treat
        /// a larger number as more verbose, with Trace at 5 being the most verbose.
        /// </summary>
        Off = 0,
        Error = 1,
        Warning = 2,
        Information = 3,
        Debug = 4,
        Trace = 5,
        PACKAGE_DEEP = Trace,

        // Another spelling that a caller uses (the scan process loads its configuration at it).
        Detail = Trace,
    }

    /// <summary>
    /// Specifies the document versions used to format the generated file/event log
    /// </summary>
    public enum DocumentVersions
    {
        /// <summary>
        /// The Description holds the count as text, and the numeric value equals that count.
        /// </summary>
        [Description("5")]
        Five = 5,
        [Description("10")]
        Ten = 10,
        [Description("15")]
        Fifteen = 15,
        [Description("20")]
        Twenty = 20,
        [Description("25")]
        TwentyFive = 25,
        /// <summary>
        /// All uses int.MaxValue so that any comparison against a count treats it as unlimited.
        /// </summary>
        [Description("All")]
        All = int.MaxValue
    }

    public enum ExchangeVersion
    {
        /// <summary>
        /// The numbers are not consecutive, because 5 is skipped between 2013 and 2016, so they
        /// must not be renumbered or derived from position.
        /// </summary>
        [Description("Microsoft Exchange 2007")]
        MicrosoftExchange2007 = 2,
        [Description("Microsoft Exchange 2010")]
        MicrosoftExchange2010 = 3,
        [Description("Microsoft Exchange 2013")]
        MicrosoftExchange2013 = 4,
        [Description("Microsoft Exchange 2016")]
        MicrosoftExchange2016 = 6,
        [Description("Microsoft Exchange 2019")]
        MicrosoftExchange2019 = 7,
        [Description("Microsoft 365")]
        Office365 = 8,

        // The names the Exchange connector's version mapper uses.
        Exchange2007 = MicrosoftExchange2007,
        Exchange2010 = MicrosoftExchange2010,
        Exchange2013 = MicrosoftExchange2013,
        Exchange2016 = MicrosoftExchange2016,
    }

    public enum MessageExportMethod
    {
        /// <summary>
        /// Quick Method allows you to export user's emails, calendars, contacts and tasks
        /// </summary>
        [Description("Quick Messages")]
        QuickMessages = 0,
        /// <summary>
        /// Filtered Method allows you to export messages by date
        /// </summary>
        [Description("Filtered")]
        Filters = 1,

        // Other spellings that callers use for the values above.
        QuickMessage = QuickMessages,
        Recommended = QuickMessages,
        FilterExportMode = Filters,
    }

    public enum ContentStreamType
    {
        Memory,
        File,
    }

    public enum StreamType
    {
        Memory = 0,
        EncryptedFile = 1,
        Rfc822EncryptedFile = 2,

        // Other spellings that callers use for the values above.
        MemoryStream = Memory,
        DiskStream = EncryptedFile, Disk = EncryptedFile, StandardStream = EncryptedFile, Compressed = EncryptedFile,
        File = Rfc822EncryptedFile, Raw = Rfc822EncryptedFile,
    }

    public enum TimePeriod
    {
        /// <summary>
        /// The display text lives in Description, and the numeric value is an ordinal index rather
        /// than a number of hours.
        /// </summary>
        [Description("Never")]
        Never = 0,
        [Description("One Hour")]
        OneHour = 1,
        [Description("Two Hours")]
        TwoHours = 2,
        [Description("Four Hours")]
        FourHours = 3,
        [Description("Six Hours")]
        SixHours = 4,
        [Description("Eight Hours")]
        EightHours = 5,
        [Description("Ten Hours")]
        TenHours = 6,
        [Description("Twelve Hours")]
        TwelveHours = 7,
        [Description("Eighteen Hours")]
        EighteenHours = 8,
        [Description("One Day")]
        OneDay = 9,
        [Description("Two Days")]
        TwoDays = 10,
        [Description("Four Days")]
        FourDays = 11,
        [Description("One Week")]
        OneWeek = 12,
        [Description("Two Weeks")]
        TwoWeeks = 13,
    }

    public enum SerializeAsType
    {
        Default = 0,
        Binary = 1,
        Json = 2
    }

    /// <summary>
    /// Specifies the report format used in the generated logs, extracted at the end of a migration
    /// </summary>
    public enum ReportFormatType
    {
        [Description("Html")]
        Html = 0,
        /// <summary>
        /// Pdf stays defined so that stored settings with value 1 still deserialize.
        /// </summary>
        [Obsolete("No longer supported - maintains backwards compatibility"), Description("Pdf")]
        Pdf = 1
    }

    public enum StorageLocation
    {
        [Description("Application Data")]
        ApplicationData = 0,
        [Description("Local Application Data")]
        LocalApplicationData = 1,
        [Description("Program Data")]
        CommonApplicationData = 2,
        [Description("Other Folder (Specify Below)")]
        OtherFolder = 3,

        // Other spellings that callers use for the values above.
        Common = CommonApplicationData,
    }

    public enum ProxyType
    {
        Default = 0,
        Explicit = 1,
        Custom = Explicit,
    }

    public enum BackingFileOperation
    {
        Delete = 0,
        Persist = 1,
        DeleteOnDispose = Delete, DeleteOnClose = Delete, DeleteAfterHashing = Delete,
        CreateCryptoStreamThatDeletesOnDispose = Delete,
        None = Persist, Read = Persist, Open = Persist, OpenOrCreate = Persist, CreateNew = Persist,
        CopyToFile = Persist, CreateRetreivedTempFile = Persist,
    }

    public enum RecipientType
    {
        /// <summary>
        /// All is 0, so a default RecipientType means every recipient kind.
        /// </summary>
        All=0, To=1, Cc=2, Bcc=3, From=4,
        ALL = All, TO = To, CC = Cc, BCC = Bcc, SENDER = From
    }

    /// <summary>
    /// Specifies the type of location where SharePoint Migration API package is stores
    /// </summary>
    public enum SharePointMigrationApiStorage
    {
        /// <summary>
        /// Without explicit values these members take 0 and 1 in declaration order, so reordering
        /// them changes stored values.
        /// </summary>
        [Description("Microsoft 365")]
        AzureOffice365,
        [Description("Azure Hosted")]
        AzureHosted,
        // Other spellings the SharePoint parts use: the service's own storage, and a storage account of ours.
        Office365 = AzureOffice365, ApiContent = AzureOffice365, Bulk = AzureOffice365,
        AzureStorage = AzureHosted, MelveVia = AzureHosted, Import = AzureHosted, Azure = AzureHosted, Container = AzureHosted,
    }

    /// <summary>
    /// Specifies the type of appointment body type used while getting a calendar/appointment
    /// undefined - no type
    /// html - html body type
    /// text - text body type
    /// best - either html or text based on what is the best type for the item
    /// </summary>
    public enum OfficeAppointmentBodyType
    {
        /// <summary>
        /// The body type of this item is undefined.
        /// </summary>
        Undefined,

        /// <summary>
        /// The body type of this item is HTML.
        /// </summary>
        Html,

        /// <summary>
        ///  The body type of this item is Text.
        /// </summary>
        Text,

        /// <summary>
        /// Client will determine the best version of the item and return that to be displayed.
        /// </summary>
        Best
    }

    /// <summary>
    /// The suppression only quiets a naming inspection and has no effect at runtime.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public enum HashConversion
    {
        /// <summary>
        /// Hexadecimal
        /// </summary>
        ByteArrayString = 0,
        Base64 = 1,
        ToStringBytes = ByteArrayString, HashHex = ByteArrayString, None = ByteArrayString,
        Base64String = Base64
    }

    public enum CmtDbType
    {
        /// <summary>
        /// Unknown is last, so a default CmtDbType is Sqlite rather than Unknown.
        /// </summary>
        Sqlite, Postgre, Unknown,
        SqlServer,
        SQLite = Sqlite, SQLITE = Sqlite, SQLiteStandard = Sqlite,
        PostgreSQL = Postgre,
        MsSql = SqlServer, MSSQL = SqlServer
    }

    public enum DatabaseProvider
    {
        Postgre,
        /// <summary>
        /// Postgre is first, so a default DatabaseProvider is Postgre rather than NotSet.
        /// </summary>
        NotSet,
        Local,
        SQLServer,
        PGSQL = Postgre, PostgreSQL = Postgre, Postgres = Postgre,
        SQLite3 = Local, TypeSqlLite = Local,
        sqlserver = SQLServer
    }
}
