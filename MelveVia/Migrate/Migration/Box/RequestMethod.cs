/*
 * Enumerates the two request methods, Get and Post.
 */
namespace MelveVia.Migrate.Migration.Box;

public enum RequestMethod
{
    Get,
    Post
}
