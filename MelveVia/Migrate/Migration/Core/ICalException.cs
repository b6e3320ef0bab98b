using System;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Thrown when an iCalendar text lacks a part that ICalParser needs.
    /// </summary>
    public class ICalException : Exception
    {
        public ICalException(string message) : base(message)
        {
        }
    }
}
