/*
 * Plain mutable holder for a mail item's id, subject and date; nothing is validated, and Date
 * stays default(DateTime) until it is set.
 */
using System;

namespace MelveVia.Migrate.Common
{
    public class PartialMailEntry
    {
        private string id;
        private string subject;
        private DateTime date;

        public PartialMailEntry()
        {
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Subject
        {
            get { return subject; }
            set { subject = value; }
        }

        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }
    }
}
