namespace MelveVia.Migrate.Migration.Core.SqlServerDatabase.Models
{
    using System;

    /// <summary>
    /// Auth data entry model.
    /// </summary>
    public class AuthDataEntry
    {
        /// <summary>
        /// Gets or sets Id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets ConnectionId.
        /// </summary>
        public int ConnectionId { get; set; }

        /// <summary>
        /// Gets or sets Identifier.
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Gets or sets Data.
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// Gets or sets UTC timestamp.
        /// </summary>
        public DateTime TimestampUtc { get; set; }
    }
}
