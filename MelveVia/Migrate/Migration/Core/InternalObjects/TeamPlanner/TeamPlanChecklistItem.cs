/*
 * Represents one checklist entry of a planner task and defines when two entries count as the same.
 */
using System;

namespace MelveVia.Migrate.Migration.Core.InternalObjects.TeamPlanner;
public class TeamPlanChecklistItem
{

    public string Id
    {
        get { return _Id; }
        set { _Id = value; }
    }

    public bool IsChecked
    {
        get { return _IsChecked; }
        set { _IsChecked = value; }
    }

    public string Title
    {
        get { return _Title; }
        set { _Title = value; }
    }

    public string OrderHint
    {
        get { return _OrderHint; }
        set { _OrderHint = value; }
    }

    private string _Id;
    private bool _IsChecked;
    private string _Title;
    private string _OrderHint;

    public override bool Equals(object obj)
    {
        if (obj == null || !GetType().Equals(obj.GetType()))
            return false;

        var o = (TeamPlanChecklistItem)obj;

        // Id and OrderHint are ignored, so the same entry read with a different id or position
        // still matches when its checked state and case-insensitive title agree.
        return IsChecked == o.IsChecked && String.Equals(Title, o.Title, StringComparison.InvariantCultureIgnoreCase);
    }

}
