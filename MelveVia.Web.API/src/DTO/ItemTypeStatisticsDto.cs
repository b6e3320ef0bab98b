/*
 * Keeps forty-eight separate integer counters, four for each of twelve item kinds: export success,
 * export failure, import success and import failure. Each public property reads or writes exactly
 * one private field and does nothing else. The object stores whatever callers assign and never
 * totals, checks or derives a value. A new instance has every counter at zero, and callers raise
 * counts by setting or incrementing properties before reading them back.
 */
namespace MelveVia.Web.API.DTO
{
    /// <summary>
    /// Counters are not linked: changing EmailExportFailure leaves EmailExportSuccess and every
    /// other counter as it was. Nothing enforces that a kind's success and failure counts add up to
    /// any item total.
    /// </summary>
    public class ItemTypeStatisticsDto
    {
        /// <summary>
        /// Fields have no initializer, so each begins at int's default of 0. The first twenty-four
        /// run email, appointment, contact, chat message, group and other, with four counters per
        /// kind in the same order.
        /// </summary>
        private int emailExportSuccess;
        private int emailExportFailure;
        private int emailImportSuccess;
        private int emailImportFailure;
        private int appointmentExportSuccess;
        private int appointmentExportFailure;
        private int appointmentImportSuccess;
        private int appointmentImportFailure;
        private int contactExportSuccess;
        private int contactExportFailure;
        private int contactImportSuccess;
        private int contactImportFailure;
        private int chatMessageExportSuccess;
        private int chatMessageExportFailure;
        private int chatMessageImportSuccess;
        private int chatMessageImportFailure;
        private int groupExportSuccess;
        private int groupExportFailure;
        private int groupImportSuccess;
        private int groupImportFailure;
        private int otherExportSuccess;
        private int otherExportFailure;
        private int otherImportSuccess;
        private int otherImportFailure;
        /// <summary>
        /// Document counters keep the same order as the kinds above: export success, export
        /// failure, import success, import failure.
        /// </summary>
        private int documentExportSuccess;
        private int documentExportFailure;
        private int documentImportSuccess;
        private int documentImportFailure;

        /// <summary>
        /// Document folder counters are kept apart from the document counters above, so adding to
        /// one never changes the other.
        /// </summary>
        private int documentFolderExportSuccess;
        private int documentFolderExportFailure;
        private int documentFolderImportSuccess;
        private int documentFolderImportFailure;

        /// <summary>
        /// Link parser counters follow the same four-counter layout, and the class treats them no
        /// differently from the item kinds.
        /// </summary>
        private int linkParserExportSuccess;
        private int linkParserExportFailure;
        private int linkParserImportSuccess;
        private int linkParserImportFailure;

        /// <summary>
        /// Note and task counters complete the set, making twelve groups of four.
        /// </summary>
        private int noteExportSuccess;
        private int noteExportFailure;
        private int noteImportSuccess;
        private int noteImportFailure;

        private int taskExportSuccess;
        private int taskExportFailure;
        private int taskImportSuccess;
        private int taskImportFailure;

        /// <summary>
        /// Group member counters are distinct from the group counters, so group and member tallies
        /// grow independently.
        /// </summary>
        private int groupMemberExportSuccess;
        private int groupMemberExportFailure;
        private int groupMemberImportSuccess;
        private int groupMemberImportFailure;

        /// <summary>
        /// The empty public constructor behaves like the one the compiler would supply. Because no
        /// other constructor is declared, callers can write new ItemTypeStatisticsDto {
        /// EmailExportSuccess = 3 }, and serializers that need a parameterless constructor can
        /// create instances.
        /// </summary>
        public ItemTypeStatisticsDto()
        {

        }

        /// <summary>
        /// The getter returns the field and the setter stores the value as given, with no range
        /// check, so a negative count such as -1 is kept.
        /// </summary>
        public int EmailExportSuccess
        {
            get
            {
                return emailExportSuccess;
            }
            set
            {
                emailExportSuccess = value;
            }
        }

        /// <summary>
        /// stats.EmailExportFailure++ is a read followed by a separate write. Two threads
        /// incrementing at once can both read 4 and both write 5, so concurrent callers need their
        /// own locking.
        /// </summary>
        public int EmailExportFailure
        {
            get
            {
                return emailExportFailure;
            }
            set
            {
                emailExportFailure = value;
            }
        }

        /// <summary>
        /// Import counters are never compared with export counters here, so EmailImportSuccess may
        /// end up above or below EmailExportSuccess.
        /// </summary>
        public int EmailImportSuccess
        {
            get
            {
                return emailImportSuccess;
            }
            set
            {
                emailImportSuccess = value;
            }
        }

        public int EmailImportFailure
        {
            get
            {
                return emailImportFailure;
            }
            set
            {
                emailImportFailure = value;
            }
        }

        /// <summary>
        /// Under C#'s default unchecked arithmetic, incrementing a counter at int.MaxValue
        /// (2147483647) wraps it to -2147483648 with no exception.
        /// </summary>
        public int AppointmentExportSuccess
        {
            get
            {
                return appointmentExportSuccess;
            }
            set
            {
                appointmentExportSuccess = value;
            }
        }

        public int AppointmentExportFailure
        {
            get
            {
                return appointmentExportFailure;
            }
            set
            {
                appointmentExportFailure = value;
            }
        }

        public int AppointmentImportSuccess
        {
            get
            {
                return appointmentImportSuccess;
            }
            set
            {
                appointmentImportSuccess = value;
            }
        }

        public int AppointmentImportFailure
        {
            get
            {
                return appointmentImportFailure;
            }
            set
            {
                appointmentImportFailure = value;
            }
        }

        /// <summary>
        /// Assigning overwrites rather than adds. After ContactExportSuccess = 5, a caller that
        /// wants to accumulate must read, add and write back, for example storing 5 plus 3 as 8.
        /// </summary>
        public int ContactExportSuccess
        {
            get
            {
                return contactExportSuccess;
            }
            set
            {
                contactExportSuccess = value;
            }
        }

        public int ContactExportFailure
        {
            get
            {
                return contactExportFailure;
            }
            set
            {
                contactExportFailure = value;
            }
        }

        public int ContactImportSuccess
        {
            get
            {
                return contactImportSuccess;
            }
            set
            {
                contactImportSuccess = value;
            }
        }

        public int ContactImportFailure
        {
            get
            {
                return contactImportFailure;
            }
            set
            {
                contactImportFailure = value;
            }
        }

        /// <summary>
        /// Chat message counters behave exactly like the email ones: each is a plain stored int
        /// with no side effect on reading or writing.
        /// </summary>
        public int ChatMessageExportSuccess
        {
            get
            {
                return chatMessageExportSuccess;
            }
            set
            {
                chatMessageExportSuccess = value;
            }
        }

        public int ChatMessageExportFailure
        {
            get
            {
                return chatMessageExportFailure;
            }
            set
            {
                chatMessageExportFailure = value;
            }
        }

        public int ChatMessageImportSuccess
        {
            get
            {
                return chatMessageImportSuccess;
            }
            set
            {
                chatMessageImportSuccess = value;
            }
        }

        public int ChatMessageImportFailure
        {
            get
            {
                return chatMessageImportFailure;
            }
            set
            {
                chatMessageImportFailure = value;
            }
        }

        /// <summary>
        /// Group counters cover groups only; members are tallied in the GroupMember properties near
        /// the end.
        /// </summary>
        public int GroupExportSuccess
        {
            get
            {
                return groupExportSuccess;
            }
            set
            {
                groupExportSuccess = value;
            }
        }

        public int GroupExportFailure
        {
            get
            {
                return groupExportFailure;
            }
            set
            {
                groupExportFailure = value;
            }
        }

        public int GroupImportSuccess
        {
            get
            {
                return groupImportSuccess;
            }
            set
            {
                groupImportSuccess = value;
            }
        }

        public int GroupImportFailure
        {
            get
            {
                return groupImportFailure;
            }
            set
            {
                groupImportFailure = value;
            }
        }

        /// <summary>
        /// Other counters obey the same rules as the rest; which items go into them is decided by
        /// whoever sets them.
        /// </summary>
        public int OtherExportSuccess
        {
            get
            {
                return otherExportSuccess;
            }
            set
            {
                otherExportSuccess = value;
            }
        }

        public int OtherExportFailure
        {
            get
            {
                return otherExportFailure;
            }
            set
            {
                otherExportFailure = value;
            }
        }

        public int OtherImportSuccess
        {
            get
            {
                return otherImportSuccess;
            }
            set
            {
                otherImportSuccess = value;
            }
        }

        public int OtherImportFailure
        {
            get
            {
                return otherImportFailure;
            }
            set
            {
                otherImportFailure = value;
            }
        }

        /// <summary>
        /// Combined figures are left to callers. DocumentExportSuccess 40 plus
        /// DocumentExportFailure 2 gives 42 export outcomes, a sum this class never stores.
        /// </summary>
        public int DocumentExportSuccess
        {
            get
            {
                return documentExportSuccess;
            }
            set
            {
                documentExportSuccess = value;
            }
        }

        public int DocumentExportFailure
        {
            get
            {
                return documentExportFailure;
            }
            set
            {
                documentExportFailure = value;
            }
        }

        public int DocumentImportSuccess
        {
            get
            {
                return documentImportSuccess;
            }
            set
            {
                documentImportSuccess = value;
            }
        }

        public int DocumentImportFailure
        {
            get
            {
                return documentImportFailure;
            }
            set
            {
                documentImportFailure = value;
            }
        }

        /// <summary>
        /// Document folder properties read and write only the folder fields, never the document
        /// fields.
        /// </summary>
        public int DocumentFolderExportSuccess
        {
            get
            {
                return documentFolderExportSuccess;
            }
            set
            {
                documentFolderExportSuccess = value;
            }
        }

        public int DocumentFolderExportFailure
        {
            get
            {
                return documentFolderExportFailure;
            }
            set
            {
                documentFolderExportFailure = value;
            }
        }

        public int DocumentFolderImportSuccess
        {
            get
            {
                return documentFolderImportSuccess;
            }
            set
            {
                documentFolderImportSuccess = value;
            }
        }

        public int DocumentFolderImportFailure
        {
            get
            {
                return documentFolderImportFailure;
            }
            set
            {
                documentFolderImportFailure = value;
            }
        }
        
        /// <summary>
        /// Link parser properties expose their four fields under the same Export/Import and
        /// Success/Failure naming as every other kind.
        /// </summary>
        public int LinkParserExportSuccess
        {
            get
            {
                return linkParserExportSuccess;
            }
            set
            {
                linkParserExportSuccess = value;
            }
        }

        public int LinkParserExportFailure
        {
            get
            {
                return linkParserExportFailure;
            }
            set
            {
                linkParserExportFailure = value;
            }
        }

        public int LinkParserImportSuccess
        {
            get
            {
                return linkParserImportSuccess;
            }
            set
            {
                linkParserImportSuccess = value;
            }
        }

        public int LinkParserImportFailure
        {
            get
            {
                return linkParserImportFailure;
            }
            set
            {
                linkParserImportFailure = value;
            }
        }
        
        /// <summary>
        /// Note properties, like all others, keep no history: reading returns only the last value
        /// stored.
        /// </summary>
        public int NoteExportSuccess
        {
            get
            {
                return noteExportSuccess;
            }
            set
            {
                noteExportSuccess = value;
            }
        }

        public int NoteExportFailure
        {
            get
            {
                return noteExportFailure;
            }
            set
            {
                noteExportFailure = value;
            }
        }

        public int NoteImportSuccess
        {
            get
            {
                return noteImportSuccess;
            }
            set
            {
                noteImportSuccess = value;
            }
        }

        public int NoteImportFailure
        {
            get
            {
                return noteImportFailure;
            }
            set
            {
                noteImportFailure = value;
            }
        }
        
        /// <summary>
        /// Task counters start at zero like the rest. A counter never assigned therefore reads as 0
        /// and cannot be told apart from a real count of zero.
        /// </summary>
        public int TaskExportSuccess
        {
            get
            {
                return taskExportSuccess;
            }
            set
            {
                taskExportSuccess = value;
            }
        }

        public int TaskExportFailure
        {
            get
            {
                return taskExportFailure;
            }
            set
            {
                taskExportFailure = value;
            }
        }

        public int TaskImportSuccess
        {
            get
            {
                return taskImportSuccess;
            }
            set
            {
                taskImportSuccess = value;
            }
        }

        public int TaskImportFailure
        {
            get
            {
                return taskImportFailure;
            }
            set
            {
                taskImportFailure = value;
            }
        }

        /// <summary>
        /// Group member properties close the set. Adding a thirteenth kind means adding four fields
        /// and four properties in the same pattern.
        /// </summary>
        public int GroupMemberExportSuccess
        {
            get
            {
                return groupMemberExportSuccess;
            }
            set
            {
                groupMemberExportSuccess = value;
            }
        }

        public int GroupMemberExportFailure
        {
            get
            {
                return groupMemberExportFailure;
            }
            set
            {
                groupMemberExportFailure = value;
            }
        }

        public int GroupMemberImportSuccess
        {
            get
            {
                return groupMemberImportSuccess;
            }
            set
            {
                groupMemberImportSuccess = value;
            }
        }

        /// <summary>
        /// As with every kind, failures are stored apart from successes, so a rate is left to the
        /// caller: 3 failures out of 3 plus 27 gives 10%.
        /// </summary>
        public int GroupMemberImportFailure
        {
            get
            {
                return groupMemberImportFailure;
            }
            set
            {
                groupMemberImportFailure = value;
            }
        }
    }

}
