namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics
{
    /// <summary>
    /// The text that the scan statistics queries put in place of a missing (null) value.
    /// </summary>
    public static class EnvNullValue
    {
        public const string UserNameNullValue = "";
        public const string DepartmentNullValue = "";
        public const string TitleNullValue = "";
        public const string ManagerNullValue = "";
        public const string ManagerEmailNullValue = "";
        public const string LanguageNullValue = "";
        public const string FileNameNullValue = "";
        public const string FileTypeNullValue = "";
        public const string CreatedByNullValue = "";
        public const string CreatedByIdNullValue = "";
        public const string ModifiedByNullValue = "";
        public const string ModifiedByIdNullValue = "";
        public const string CheckedOutToNullValue = "";
    }
}
