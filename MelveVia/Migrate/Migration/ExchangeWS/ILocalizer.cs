using System.Linq.Expressions;

namespace MelveVia.Migrate.Migration.ExchangeWS
{
    /// <summary>
    /// Gives the display text of a resource member, named by an expression such as
    /// () => Strings.ItemAlreadyMigratedHistory. The services resolve it from the container.
    /// </summary>
    public interface ILocalizer
    {
        string Get(Expression<Func<string>> resource);
    }

    /// <summary>
    /// The localizer of the resource classes of this connector: the text is the member's value.
    /// </summary>
    public class ResourceLocalizer : ILocalizer
    {
        public string Get(Expression<Func<string>> resource)
        {
            return resource.Compile()();
        }
    }
}
