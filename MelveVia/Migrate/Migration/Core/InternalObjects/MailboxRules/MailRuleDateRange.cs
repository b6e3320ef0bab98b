/*
 * Holds a mutable start and end DateTime pair, each defaulting to DateTimeUtility.EpochTime until
 * assigned.
 */
using System;
using System.Reflection.Emit;
using System.Security.Principal;
using MelveVia.Migrate.Common;
using NLog;

namespace MelveVia.Migrate.Migration.Core.InternalObjects.MailboxRules
{
    public class MailRuleDateRange
    {
        #region Fields
        /// <summary>
        /// With the parameterless constructor, start and end stay equal at this epoch value.
        /// </summary>
        private DateTime startDate = DateTimeUtility.EpochTime;
        private DateTime endDate = DateTimeUtility.EpochTime;
        #endregion

        #region Constructors
        public MailRuleDateRange()
        {

        }

        /// <summary>
        /// No ordering check is made, so an end before the start is stored as given.
        /// </summary>
        public MailRuleDateRange(DateTime start, DateTime end)
        {
            this.StartDate = start;
            this.EndDate = end;
        }
        #endregion

        #region Properties
        public DateTime StartDate
        {
            get { return startDate; }
            set { startDate = value; }
        }

        public DateTime EndDate
        {
            get { return endDate; }
            set { endDate = value; }
        }
        #endregion
    }
}
