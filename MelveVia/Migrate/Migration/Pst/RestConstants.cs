namespace MelveVia.Migrate.Migration.Pst
{
    /// <summary>
    /// The special PST folders whose items are exported apart from mail, with the container class
    /// of the folder and the message class of the items that each holds.
    /// </summary>
    public static class RestConstants
    {
        public const string Calendar = "Calendar";
        public const string Contacts = "Contacts";
        public const string Tasks = "Tasks";
        public const string Notes = "Notes";

        public const string IpmAppointment = "IPF.Appointment";
        public const string IpmContact = "IPF.Contact";
        public const string IpmTask = "IPF.Task";
        public const string IpmNote = "IPF.StickyNote";

        public const string Event = "IPM.Appointment";
        public const string Contact = "IPM.Contact";
        public const string Task = "IPM.Task";
        public const string Note = "IPM.StickyNote";
    }
}
