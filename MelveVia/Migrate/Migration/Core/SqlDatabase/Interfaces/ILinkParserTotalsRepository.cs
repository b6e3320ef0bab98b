/*
 * Recalculates link parser totals, optionally for one id. The second method also returns the
 * per-user rows as a read-only list.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;
using Npgsql;

namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces
{
    public interface ILinkParserTotalsRepository
    {
        void RecalculateLinkParserTotals(Guid? id = null);

        IReadOnlyList<LinkParserUserRow> RecalculateAndReturnUserRows(Guid? id = null);
    }
}
