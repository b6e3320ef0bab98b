/*
 * Holds the content of a calendar event as one unparsed string.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class ICalEvent
    {
        private string _content;
   
        public string Content
        {
            get => _content;
            set => _content = value;
        }
    }
}
