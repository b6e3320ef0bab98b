/*
 * Holds a minimum and maximum size as ints. The parameterless constructor leaves both at
 * Int32.MinValue, while the other stores its arguments through the setters without checking that
 * min does not exceed max.
 */
using System;

namespace MelveVia.Migrate.Migration.Core.InternalObjects.MailboxRules
{
    public class MailRuleSizeRange
    {
        private int minimumSize = Int32.MinValue;
        private int maximumSize = Int32.MinValue;

        public MailRuleSizeRange()
        {
        }

        public MailRuleSizeRange(Int32 min, Int32 max)
        {
            MinimumSize = min;
            MaximumSize = max;
        }
        public Int32 MinimumSize { get { return minimumSize; } set { minimumSize = value; } }
        public Int32 MaximumSize { get { return maximumSize; } set { maximumSize = value; } }
    }
}
