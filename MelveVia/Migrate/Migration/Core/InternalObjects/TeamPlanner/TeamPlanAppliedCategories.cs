/*
 * Compares sets of applied category flags by content: the counts must be equal and every key of
 * this instance must be present in the other with the same bool. For example, {a:true} and
 * {a:false} differ.
 */
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core.InternalObjects.TeamPlanner;
public class TeamPlanAppliedCategories
{

    public override bool Equals(object obj)
    {
        if (obj == null || !GetType().Equals(obj.GetType()))
            return false;

        var o = (TeamPlanAppliedCategories)obj;


        return AdditionalData.Keys.Count == o.AdditionalData.Keys.Count && AdditionalData.Keys.All(c => o.AdditionalData.ContainsKey(c) && AdditionalData[c] == o.AdditionalData[c]);
    }

    public Dictionary<string, bool> AdditionalData = new Dictionary<string, bool>();
}
