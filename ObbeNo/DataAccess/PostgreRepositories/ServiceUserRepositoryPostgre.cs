using Microsoft.EntityFrameworkCore;
using ObbeNo.DataAccess.Repositories;

namespace ObbeNo.DataAccess.PostgreRepositories;

/// <summary>
/// The migration service's user repository: a singleton that takes a context from the pooled
/// factory for each query.
/// </summary>
public class ServiceUserRepositoryPostgre : UserRepositoryPostgreBase
{
    private readonly IDbContextFactory<AppDbContext> _contextFactory;

    public ServiceUserRepositoryPostgre(IDbContextFactory<AppDbContext> contextFactory)
    {
        _contextFactory = contextFactory ?? throw new ArgumentNullException(nameof(contextFactory));
    }

    protected override T Query<T>(Func<AppDbContext, T> query)
    {
        using var context = _contextFactory.CreateDbContext();
        return query(context);
    }
}
