/*
 * Describes one archive entry: an id, source and destination, a progress flag and an editable
 * label. Start and completion times appear twice, as strings and as nullable dates.
 */
namespace MelveVia.Web.API.DTO
{
    public class ArchiveDto
    {
        public int Id { get; set; }

        public string StartTime { get; set; }

        public string CompletedTime { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? CompletedDate { get; set; }

        public string Source { get; set; }

        public string Destination { get; set; }

        public bool InProgress { get; set; }

        public string EditableLabel { get; set; }
    }
}
