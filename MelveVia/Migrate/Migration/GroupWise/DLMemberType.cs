/*
 * Two kinds of distribution list member: a single member or a nested group.
 */
namespace MelveVia.Migrate.Migration.GroupWise
{
    public enum DLMemberType
    {
        Member,
        Group
    }
}
