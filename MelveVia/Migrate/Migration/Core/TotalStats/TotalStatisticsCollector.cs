/*
 * Recalculates the stored totals for one id, then recalculates the link-parser user rows for the
 * same id and passes them to an optional callback. Both repositories are built once in the
 * constructor from the same connection string. A repository failure reaches the caller, but a
 * callback failure is only logged.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;
using NLog;

namespace MelveVia.Migrate.Migration.Core.TotalStats
{
  public class TotalStatisticsCollector : ITotalStatisticsCollector
  {
    static readonly Logger Logger = LogManager.GetLogger("TotalStatisticsCollector");

    readonly IRepositoryFactory _repositoryFactory;
    readonly ITotalStatisticsRepository _repository;
    readonly ILinkParserTotalsRepository _linkParserRepository;
    readonly Guid _id;
    readonly Action<IReadOnlyList<LinkParserUserRow>> _publishLinkParserRows;

    public TotalStatisticsCollector(
      IRepositoryFactory repositoryFactory,
      string connectionString,
      Guid? id = null,
      Action<IReadOnlyList<LinkParserUserRow>> publishLinkParserRows = null)
    {
      ThrowIf.Argument.IsNull(repositoryFactory, nameof(repositoryFactory));
      ThrowIf.Argument.IsNull(connectionString, nameof(connectionString));

      _repositoryFactory = repositoryFactory;
      _repository = _repositoryFactory.BuildTotalStatisticsRepository(connectionString);
      _linkParserRepository = _repositoryFactory.BuildLinkParserTotalsRepository(connectionString);
      // A null id becomes Guid.Empty, so both recalculation calls always receive a concrete key.
      _id = id ?? Guid.Empty;
      _publishLinkParserRows = publishLinkParserRows;
    }

    public void RecalculateStatistics()
    {
      Logger.Trace("TotalStatisticsCollector.RecalculateStatistics");
      _repository.RecalculateTotalStatistics(_id);

      // The totals recalculation has already run at this point. The rows are recalculated even
      // when no callback was given.
      IReadOnlyList<LinkParserUserRow> linkParserRows = _linkParserRepository.RecalculateAndReturnUserRows(_id);

      if (_publishLinkParserRows == null)
      {
        return;
      }

      try
      {
        _publishLinkParserRows(linkParserRows);
      }
      catch (Exception ex)
      {
        // The exception is logged and not rethrown, so a failing callback does not undo or hide
        // the recalculation that already ran.
        Logger.Error(ex, "Failed to publish Link Parser user rows after recalculation.");
      }
    }
  }
}
