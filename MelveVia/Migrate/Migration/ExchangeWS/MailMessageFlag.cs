/*
 * Combinable message flag bits, for example Read plus Unsent gives 9.
 */
using System;

namespace MelveVia.Migrate.Migration.ExchangeWS
{
    [Flags]
    public enum MailMessageFlag
    {
        None = 0,
        Read = 1,
        Unsent = 8,
        Resend = 128
    }
}
