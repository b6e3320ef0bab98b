/*
 * Holds one task assignee as an email and an id; with no Equals override, two instances match only
 * by reference.
 */
namespace MelveVia.Migrate.Migration.Core.InternalObjects.TeamPlanner;
public class TeamPlanAssignment
{

    public string AssignedToEmail
    {
        get { return _AssignedToEmail; }
        set { _AssignedToEmail = value; }
    }

    public string AssignedToId
    {
        get { return _AssignedToId; }
        set { _AssignedToId = value; }
    }

    private string _AssignedToEmail;
    private string _AssignedToId;
}
