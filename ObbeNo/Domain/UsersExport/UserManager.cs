/*
 * Manages a batch's migration items through the repository and converts them to and from the
 * UserConfiguration rows of the users file. An import reads the file through CsvUtils and matches
 * each row to a stored item by import and export name to settle its password, then inserts or
 * updates it. An export maps stored items back to rows and writes them as a tab-separated stream,
 * which the workbook export parses again into cells. ToMigrationItem and ToUserConfiguration are
 * the two mappings and must stay in step field by field.
 */
using System.Globalization;
using CsvHelper;
using CsvHelper.Configuration;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ConfigurationException = MelveVia.Migrate.Common.ConfigurationException;

namespace ObbeNo.Domain.UsersExport;

public class UserManager : IUserManager
{
    /// <summary>
    /// Length of the password given to an imported user that has none in the file and none on a
    /// stored item.
    /// </summary>
    private const int GeneratedPasswordLength = 10;

    private readonly IMigrationItemRepository _migrationItemRepository;
    private readonly IUserInfoProvider _userInfoProvider;

    public UserManager(IMigrationItemRepository migrationItemRepository, IUserInfoProvider userInfoProvider)
    {
        _migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
        _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
    }

    public void Add(UserConfiguration item, Guid configurationId)
    {
        _migrationItemRepository.Insert(ToMigrationItem(item, configurationId));
    }

    /// <summary>
    /// The stored item with the same id field (the item's node id) takes the item's fields.
    /// </summary>
    public void Update(UserConfiguration item, Guid configurationId)
    {
        // Matches on the id field, not the database id. No match throws before anything is
        // written.
        var stored = GetConfigurationMigrationItems(configurationId).FirstOrDefault(x => x.IdField == item.NodeId)
            ?? throw new ConfigurationException($"The migration item {item.NodeId} is not in the batch.");
        var updated = ToMigrationItem(item, configurationId);
        // The mapping builds a new item, so the database id is carried over. The stored object
        // references replace whatever the edit sends, so an update keeps the item bound to the
        // same source and destination objects.
        updated.Id = stored.Id;
        updated.ObjectRef = stored.ObjectRef;
        updated.ImportObjectRef = stored.ImportObjectRef;
        _migrationItemRepository.Update(updated);
    }

    public void Delete(Guid configurationId, List<int> ids)
    {
        _migrationItemRepository.Delete(configurationId, ids);
    }

    /// <summary>
    /// Adds the file's items to the batch (only those of the export type, where one is given); an
    /// item whose import and export names are the batch's already updates that one.
    /// </summary>
    public void ImportFromFile(Guid configurationId, string location, UserType? exportType = null)
    {
        // Loaded once and grown as items are inserted. A name pair that appears twice in the file
        // therefore updates the row its first occurrence inserted instead of adding a duplicate,
        // and takes that row's password if its own is empty.
        var existing = GetConfigurationMigrationItems(configurationId);
        // With no export type every row is taken; with UserType.User only rows whose export type
        // is User are imported.
        foreach (var item in GetFromFile(location).Where(x => exportType is null || x.ExportType == exportType))
        {
            var outcome = GetImportedPasswordOutcome(item, existing, out var stored);
            // Items from GetFromFile carry Guid.Empty, so the batch id is set here before saving.
            item.ConfigurationId = configurationId;
            // Imported and None leave the file's value. None means neither the file nor a stored
            // item has a password and the item is not a user, so it stays empty.
            item.Password = outcome switch
            {
                ImportedPasswordOutcome.Kept => stored!.Password,
                ImportedPasswordOutcome.Generated => PasswordGenerator.Generate(GeneratedPasswordLength),
                _ => item.Password
            };
            if (stored is null)
            {
                item.Id = _migrationItemRepository.Insert(item);
                existing.Add(item);
            }
            else
            {
                item.Id = stored.Id;
                // The stored id field wins over the one the row produced, which is a fresh Guid
                // when the row had no node id, so the item's identity stays the same across
                // imports.
                item.IdField = stored.IdField;
                _migrationItemRepository.Update(item);
            }
        }
    }

    public List<MigrationItem> GetFromFile(string location)
    {
        // File items belong to no batch yet. A row without a node id gets a new Guid id field each
        // time the file is read.
        return CsvUtils.ImportUsersFromFile(location).Select(x => ToMigrationItem(x, Guid.Empty)).ToList();
    }

    public List<MigrationItem> GetConfigurationMigrationItems(Guid configurationId)
    {
        return _migrationItemRepository.GetByConfigurationId(configurationId).ToList();
    }

    public MigrationItemsSummary GetSummaryInfo(Guid configurationId)
    {
        var items = GetConfigurationMigrationItems(configurationId);
        return new MigrationItemsSummary { TotalCount = items.Count, MigrateCount = items.Count(x => x.Migrate) };
    }

    /// <summary>
    /// Sets one flag of the items, named as the item's property (Migrate, Priority, Mail, ...).
    /// </summary>
    public void MigrateItemPropertyChange(Guid configurationId, List<int> ids, bool selected, string property)
    {
        // Only bool properties qualify, and the name compares without case, so "mail" sets Mail.
        // An unknown or non-bool name throws before any item is touched.
        var flagProperty = typeof(MigrationItem).GetProperties()
            .FirstOrDefault(p => p.PropertyType == typeof(bool) && string.Equals(p.Name, property, StringComparison.OrdinalIgnoreCase))
            ?? throw new ConfigurationException($"A migration item has no flag {property}.");
        foreach (var item in _migrationItemRepository.GetByIds(configurationId, ids))
        {
            flagProperty.SetValue(item, selected);
            // Each item is saved on its own, so a failure partway leaves the earlier items
            // changed.
            _migrationItemRepository.Update(item);
        }
    }

    public void MigrationTypeChange(Guid configurationId, List<int> ids, UserType importType, MigrationItemFlags flags)
    {
        foreach (var item in _migrationItemRepository.GetByIds(configurationId, ids))
        {
            item.ImportType = importType;
            // Every listed content flag is overwritten, so a kind missing from flags is turned
            // off. E.g. Mail | Contact (5) sets Mail and Contacts and clears Calendar, Tasks,
            // Notes, Drive and Sites; Channels and LinksParser keep their values.
            item.Mail = flags.HasFlag(MigrationItemFlags.Mail);
            item.Calendar = flags.HasFlag(MigrationItemFlags.Calendar);
            item.Contacts = flags.HasFlag(MigrationItemFlags.Contact);
            item.Tasks = flags.HasFlag(MigrationItemFlags.Task);
            item.Notes = flags.HasFlag(MigrationItemFlags.Note);
            item.Drive = flags.HasFlag(MigrationItemFlags.Document);
            item.Sites = flags.HasFlag(MigrationItemFlags.Site);
            _migrationItemRepository.Update(item);
        }
    }

    public Stream ExportToFile()
    {
        // The batch comes from the current user's configuration, not from a parameter.
        return WriteUsersFile(GetConfigurationMigrationItems(_userInfoProvider.CurrentUser.ConfigurationInfo.ConfigurationId).Select(ToUserConfiguration));
    }

    public Stream ExportSample()
    {
        // One row holding only the two names; the header written with it still shows every column.
        return WriteUsersFile([new UserConfiguration { ExportName = "user@source.example", ImportName = "user@destination.example" }]);
    }

    /// <summary>
    /// A workbook with one sheet: a header row of the users file's columns, then a row per item.
    /// </summary>
    public Stream ExportToFile(Configuration configuration, Guid configurationId)
    {
        // The users file is written and parsed back, so the workbook gets the same header, values
        // and user type names as the tab-separated export.
        var rows = ReadRows(WriteUsersFile(GetConfigurationMigrationItems(configurationId).Select(ToUserConfiguration)));
        var stream = new MemoryStream();
        // Disposing the document saves the package into the stream, so the stream is rewound and
        // returned only after this block.
        using (var document = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
        {
            var workbook = document.AddWorkbookPart();
            workbook.Workbook = new Workbook();
            var sheet = workbook.AddNewPart<WorksheetPart>();
            // Every cell is an inline string, so values such as True or a type name stay text
            // exactly as the users file wrote them.
            sheet.Worksheet = new Worksheet(new SheetData(rows.Select(row =>
                new Row(row.Select(value => new Cell { DataType = CellValues.InlineString, InlineString = new InlineString(new Text(value)) })))));
            // The Sheets entry links the workbook to the worksheet part through that part's
            // relationship id.
            workbook.Workbook.AppendChild(new Sheets(new Sheet { Id = workbook.GetIdOfPart(sheet), SheetId = 1, Name = "Users" }));
        }

        stream.Position = 0;
        return stream;
    }

    /// <summary>
    /// How an imported item's password is set, against the batch's items: the stored item is the
    /// one with the same import and export names.
    /// </summary>
    public static ImportedPasswordOutcome GetImportedPasswordOutcome(MigrationItem imported, List<MigrationItem> existing, out MigrationItem? stored)
    {
        // Both names compare without case, so "A@x" matches "a@X". The stored item is looked up
        // before the password checks, so the caller gets it whatever the outcome.
        stored = existing.FirstOrDefault(x => string.Equals(x.ImportName, imported.ImportName, StringComparison.OrdinalIgnoreCase)
                                              && string.Equals(x.ExportName, imported.ExportName, StringComparison.OrdinalIgnoreCase));
        // A password in the file wins even over a stored one.
        if (!string.IsNullOrEmpty(imported.Password))
        {
            return ImportedPasswordOutcome.Imported;
        }

        // Reached only when the file has no password; a stored non-empty password is kept.
        if (!string.IsNullOrEmpty(stored?.Password))
        {
            return ImportedPasswordOutcome.Kept;
        }

        // Only user exports get a generated password; any other type with no password anywhere
        // stays without one.
        return imported.ExportType == UserType.User ? ImportedPasswordOutcome.Generated : ImportedPasswordOutcome.None;
    }

    /// <summary>
    /// A missing node id gets a new Guid, so every mapped item has a non-empty id field. Given and
    /// family names are kept in Name and Description.
    /// </summary>
    private static MigrationItem ToMigrationItem(UserConfiguration item, Guid configurationId) => new()
    {
        ConfigurationId = configurationId,
        IdField = string.IsNullOrEmpty(item.NodeId) ? Guid.NewGuid().ToString() : item.NodeId,
        Name = item.GivenName,
        Description = item.FamilyName,
        ExportName = item.ExportName,
        ExportType = item.ExportObjectType,
        ImportName = item.ImportName,
        ImportType = item.ObjectType,
        Password = item.Password,
        ObjectRef = item.ObjectRef,
        ImportObjectRef = item.ImportObjectRef,
        ArchivePath = item.ArchivePath,
        DocumentsPath = item.DocumentsPath,
        DocumentsDestinationPath = item.DocumentsDestinationPath,
        Migrate = item.ProcessUser,
        Priority = item.IsPriority,
        Mail = item.ProcessMail,
        Calendar = item.ProcessCalendar,
        Contacts = item.ProcessContacts,
        Tasks = item.ProcessTasks,
        Notes = item.ProcessNotes,
        Drive = item.ProcessDocuments,
        Sites = item.ProcessSites,
        Channels = item.ProcessChannels,
        LinksParser = item.ProcessLinksParser
    };

    /// <summary>
    /// The inverse of ToMigrationItem, so an exported file imports back to the same fields. A
    /// property added to one mapping has to be added to the other as well.
    /// </summary>
    public static UserConfiguration ToUserConfiguration(MigrationItem item) => new()
    {
        NodeId = item.IdField,
        GivenName = item.Name,
        FamilyName = item.Description,
        ExportObjectType = item.ExportType,
        ObjectType = item.ImportType,
        ExportName = item.ExportName,
        ImportName = item.ImportName,
        Password = item.Password,
        ObjectRef = item.ObjectRef,
        ImportObjectRef = item.ImportObjectRef,
        ArchivePath = item.ArchivePath,
        DocumentsPath = item.DocumentsPath,
        DocumentsDestinationPath = item.DocumentsDestinationPath,
        ProcessUser = item.Migrate,
        IsPriority = item.Priority,
        ProcessMail = item.Mail,
        ProcessCalendar = item.Calendar,
        ProcessContacts = item.Contacts,
        ProcessTasks = item.Tasks,
        ProcessNotes = item.Notes,
        ProcessDocuments = item.Drive,
        ProcessSites = item.Sites,
        ProcessChannels = item.Channels,
        ProcessLinksParser = item.LinksParser
    };

    // The users file as CsvUtils reads it: tab-separated, a header row of the mapped names.
    private static MemoryStream WriteUsersFile(IEnumerable<UserConfiguration> users)
    {
        var stream = new MemoryStream();
        // leaveOpen keeps the memory stream usable after the writer is disposed; the disposal
        // flushes the buffered text into it before the rewind.
        using (var writer = new StreamWriter(stream, leaveOpen: true))
        using (var csv = new CsvWriter(writer, new CsvConfiguration(CultureInfo.InvariantCulture) { Delimiter = "\t" }))
        {
            // Registered on this writer only, so just this file's user type columns use the
            // declared names.
            csv.Context.TypeConverterCache.AddConverter<UserType>(new UserTypeNameConverter());
            csv.WriteRecords(users);
        }

        stream.Position = 0;
        return stream;
    }

    private static List<string[]> ReadRows(Stream usersFile)
    {
        using var reader = new StreamReader(usersFile);
        // The same tab delimiter as the writer. Every row, the header included, comes back as raw
        // strings.
        using var csv = new CsvParser(reader, new CsvConfiguration(CultureInfo.InvariantCulture) { Delimiter = "\t" });
        var rows = new List<string[]>();
        while (csv.Read())
        {
            // Record holds the row that the last successful Read parsed.
            rows.Add(csv.Record!);
        }

        return rows;
    }

    // A user type is written under its declared name (User, not one of its aliases such as GWMUser);
    // the reader takes any of them.
    private sealed class UserTypeNameConverter : CsvHelper.TypeConversion.EnumConverter
    {
        /// <summary>
        /// Aliases share a value with their declared name. Grouping fields by value and keeping the
        /// first field reflection returns gives exactly one name for each value.
        /// </summary>
        private static readonly Dictionary<UserType, string> Names = typeof(UserType).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
            .GroupBy(f => (UserType)f.GetValue(null)!).ToDictionary(g => g.Key, g => g.First().Name);

        public UserTypeNameConverter() : base(typeof(UserType)) { }

        /// <summary>
        /// A value with no entry, such as an undeclared combination, falls back to the base
        /// converter's text.
        /// </summary>
        public override string? ConvertToString(object? value, IWriterRow row, MemberMapData memberMapData) =>
            value is UserType type && Names.TryGetValue(type, out var name) ? name : base.ConvertToString(value, row, memberMapData);
    }
}
