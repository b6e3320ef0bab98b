// Stand-in for Domino, the Lotus Notes client's COM interop (not served): the types and members that 035's Notes
// exporters call. Notes/Domino is a server with a Windows client that can't run here, so this is a plain stand-in:
// the object API is declared as the callers use it, and creating the session object (the start of every Notes
// session) fails as on a machine without the Notes client.

namespace Domino;

public partial class NotesSessionClass : NotesSession
{
    /// <summary>
    /// Every member of this class throws the COMException of an unregistered class, where the
    /// interop's members call into the Notes client. No call reaches them anyway, because the
    /// constructor in NotesSessionClass.cs throws first.
    /// </summary>
    public bool ConvertMime { get => throw NotesClient.NotAvailable(); set => throw NotesClient.NotAvailable(); }

    public void Initialize(dynamic notesAdminPassword) => throw NotesClient.NotAvailable();

    public NotesDateRange CreateDateRange() => throw NotesClient.NotAvailable();

    public dynamic CreateDateTime(string arg0) => throw NotesClient.NotAvailable();

    public NotesName CreateName(dynamic s, string arg1) => throw NotesClient.NotAvailable();

    public NotesStream CreateStream() => throw NotesClient.NotAvailable();

    public NotesDatabase GetDatabase(string server, string file, bool createOnFail) => throw NotesClient.NotAvailable();

    public dynamic NotesVersion => throw NotesClient.NotAvailable();

    public dynamic Platform => throw NotesClient.NotAvailable();
}

public partial interface NotesSession
{
    bool ConvertMime { get; set; }

    NotesDateRange CreateDateRange();

    dynamic CreateDateTime(string arg0);

    NotesName CreateName(dynamic s, string arg1);

    NotesStream CreateStream();

    NotesDatabase GetDatabase(string server, string file, bool createOnFail);

    void Initialize(dynamic notesAdminPassword);

    dynamic NotesVersion { get; }

    dynamic Platform { get; }
}

public partial interface NotesDatabase
{
    NotesDatabase CreateCopy(string arg0, string tempDatabaseLocation, int arg2);

    string FilePath { get; }

    NotesDocument GetDocumentByID(string tempDocID);

    NotesView GetView(dynamic notesPeopleView);

    bool IsOpen { get; }

    void Open();

    dynamic Title { get; }

    object Views { get; }
}

public partial interface NotesView
{
    dynamic Aliases { get; }

    dynamic AutoUpdate { get; }

    dynamic BackgroundColor { get; }

    dynamic ColumnCount { get; }

    object ColumnNames { get; }

    dynamic Created { get; }

    dynamic EntryCount { get; }

    NotesDocumentCollection GetAllDocumentsByKey(string key, bool exactMatch);

    NotesDocument GetDocumentByKey(dynamic userdbpath, bool arg1);

    dynamic GetFirstDocument();

    dynamic GetNextDocument(dynamic doc);

    dynamic HeaderLines { get; }

    dynamic HttpURL { get; }

    dynamic IsCalendar { get; }

    dynamic IsCategorized { get; }

    dynamic IsConflict { get; }

    dynamic IsDefaultView { get; }

    bool IsFolder { get; }

    dynamic IsHierarchical { get; }

    dynamic IsModified { get; }

    bool IsPrivate { get; }

    dynamic IsProhibitDesignRefresh { get; }

    dynamic LastModified { get; }

    dynamic LockHolders { get; }

    dynamic Name { get; }

    dynamic NotesURL { get; }

    dynamic Parent { get; }

    dynamic ProtectReaders { get; }

    dynamic Readers { get; }

    dynamic RowLines { get; }

    dynamic SPACING { get; }

    dynamic SelectionFormula { get; }

    dynamic TopLevelEntryCount { get; }

    dynamic UniversalID { get; }

    dynamic ViewInheritedName { get; }
}

public partial interface NotesDocument
{
    NotesDocument CopyToDatabase(NotesDatabase tempDatabase);

    object Created { get; }

    NotesEmbeddedObject GetAttachment(string pFileName);

    object GetItemValue(string itemName);

    NotesMIMEEntity GetMIMEEntity(dynamic sTREAM_BODY);

    bool HasEmbedded { get; }

    object Items { get; }

    string NoteID { get; }

    void RemovePermanently(bool arg0);

    int Size { get; }

    NotesDocumentCollection Responses { get; }

    string UniversalID { get; }
}

public partial interface NotesDocumentCollection
{
    int Count { get; }

    NotesDocument GetFirstDocument();

    NotesDocument GetNextDocument(NotesDocument doc);
}

public partial interface NotesItem
{
    string Name { get; }

    object Values { get; }

    dynamic type { get; }
}

public partial interface NotesName
{
    string Abbreviated { get; }

    string Addr821 { get; }

    string Addr822Phrase { get; }

    dynamic Common { get; }
}

public partial interface NotesMIMEEntity
{
    dynamic BoundaryEnd { get; }

    dynamic BoundaryStart { get; }

    void GetContentAsBytes(NotesStream mimeStream, bool arg1);

    NotesMIMEEntity GetFirstChildEntity();

    NotesMIMEEntity GetNextSibling();

    string Headers { get; }

    dynamic Preamble { get; }
}

public partial interface NotesStream
{
    dynamic Bytes { get; }

    bool IsEOS { get; }

    int Position { get; set; }

    dynamic Read(int arg0);
}

public partial interface NotesEmbeddedObject
{
    void ExtractFile(string file);

    dynamic FileSize { get; }
}

public partial interface NotesDateRange
{
    dynamic EndDateTime { get; set; }

    dynamic StartDateTime { get; set; }
}

/// <summary>
/// Holds only ATTACHMENT, which takes the value 0 here, while the interop's IT_TYPE also lists the
/// other Notes item types.
/// </summary>
public enum IT_TYPE
{
    ATTACHMENT
}
