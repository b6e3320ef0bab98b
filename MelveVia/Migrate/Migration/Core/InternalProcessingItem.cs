/*
 * Keeps one record per user, keyed by the user id, whose Value holds a message id. Each static
 * helper builds a fresh instance for that key and then saves, deletes or reads it.
 */
namespace MelveVia.Migrate.Migration.Core;
public class InternalProcessingItem : InternalValueBase
{
    public InternalProcessingItem(Configuration configuration, string userId)
        : base(configuration, userId)
    {
        Id = userId;
    }

    public override bool Save()
    {
        return base.Save(true);
    }

    public void Delete()
    {
        _dbAccess.Delete(Id);
    }

    public static void Save(Configuration configuration, string userId, string messageId)
    {
        var item = new InternalProcessingItem(configuration, userId);
        item.Value = messageId;
        item.Save();
    }

    public static void Delete(Configuration configuration, string userId)
    {
        var item = new InternalProcessingItem(configuration, userId);
        item.Delete();
    }

    public static string Get(Configuration configuration, string userId)
    {
        var item = new InternalProcessingItem(configuration, userId);
        // Checking Exists first means a user with no record gets null, and Load is called only
        // when a record exists.
        if (item.Exists())
        {
            item.Load(userId);
            return item.Value;
        }
        else
            return null;

    }
}
