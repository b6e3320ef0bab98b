/*
 * Combinable flag status bits; Complete with Marked gives 3, and None means neither.
 */
using System;

namespace MelveVia.Migrate.Migration.ExchangeWS
{
    [Flags]
    public enum MailMessageFlagStatus
    {
        None = 0, 
        Complete = 1, 
        Marked = 2
    }
}
