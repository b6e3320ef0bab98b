using ObbeNo.DataAccess.Repositories;

namespace ObbeNo.DataAccess.PostgreRepositories;

/// <summary>
/// The web API's user repository: scoped, on the request's own <see cref="AppDbContext"/>.
/// </summary>
public class ApiUserRepositoryPostgre : UserRepositoryPostgreBase
{
    private readonly AppDbContext _context;

    public ApiUserRepositoryPostgre(AppDbContext context)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    protected override T Query<T>(Func<AppDbContext, T> query) => query(_context);
}
