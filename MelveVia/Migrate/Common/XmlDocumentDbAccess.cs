namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Names of the document store of the database access family. Only the name that
    /// ItemResultManager calls is here: the working document, the store the item results of all
    /// users are gathered in.
    /// </summary>
    public static class XmlDocumentDbAccess
    {
        public const string WorkingDocument = "WorkingDocument";
    }
}
