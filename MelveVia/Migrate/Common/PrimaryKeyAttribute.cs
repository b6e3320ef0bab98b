/*
 * Attribute holding three flags set through its constructor: a required PrimaryKey, plus
 * IgnoreDuplicates and CaseInsensitive, which both default to false.
 */
using System;

namespace MelveVia.Migrate.Common
{
    public class PrimaryKeyAttribute : Attribute
    {
        private bool primaryKey;
        private bool ignoreDuplicates;
        private bool caseInsensitive;

        /// <summary>
        /// Only primaryKey must be supplied, and all three flags stay settable through the
        /// properties afterwards; for example, [PrimaryKey(true, caseInsensitive: true)] leaves
        /// IgnoreDuplicates false.
        /// </summary>
        public PrimaryKeyAttribute(bool primaryKey, bool ignoreDuplicates = false, bool caseInsensitive = false)
        {
            this.PrimaryKey = primaryKey;
            this.IgnoreDuplicates = ignoreDuplicates;
            this.CaseInsensitive = caseInsensitive;
        }

        public bool PrimaryKey
        {
            get { return primaryKey; }
            set { primaryKey = value; }
        }

        public bool IgnoreDuplicates
        {
            get { return ignoreDuplicates; }
            set { ignoreDuplicates = value; }
        }

        public bool CaseInsensitive
        {
            get { return caseInsensitive; }
            set { caseInsensitive = value; }
        }
    }
}
