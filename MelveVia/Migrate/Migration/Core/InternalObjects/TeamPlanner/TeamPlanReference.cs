/*
 * Represents one reference attached to a planner task, with equality based on its alias and type.
 */
using System;

namespace MelveVia.Migrate.Migration.Core.InternalObjects.TeamPlanner;
public class TeamPlanReference
{

    public string Alias
    {
        get { return _Alias; }
        set { _Alias = value; }
    }

    public string Url
    {
        get { return _Url; }
        set { _Url = value; }
    }

    public string Type
    {
        get { return _Type; }
        set { _Type = value; }
    }

    public string PreviewPriority
    {
        get { return _PreviewPriority; }
        set { _PreviewPriority = value; }
    }

    private string _Alias;
    private string _Url;
    private string _Type;
    private string _PreviewPriority;

    public override bool Equals(object obj)
    {
        if (obj == null || !GetType().Equals(obj.GetType()))
            return false;

        var o = (TeamPlanReference)obj;

        // Url and PreviewPriority are ignored, and alias and type match case-insensitively under
        // the invariant culture, so two references with equal aliases and types but different URLs
        // are equal.
        return String.Equals(Alias, o.Alias, StringComparison.InvariantCultureIgnoreCase) && String.Equals(Type, o.Type, StringComparison.InvariantCultureIgnoreCase);
    }

}
