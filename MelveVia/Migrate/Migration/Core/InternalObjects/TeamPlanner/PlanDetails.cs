/*
 * Holds a plan's category descriptions together with an id, and defines equality as agreement on
 * all twenty-five categories. The id takes no part in the comparison, so details read from two
 * different plans compare equal when their categories match.
 */
using System;

namespace MelveVia.Migrate.Migration.Core.InternalObjects.TeamPlanner;
//Plan details represent the category descriptions
public class PlanDetails
{
    #region Declarations
    /// <summary>
    /// May be null; Equals handles that case through null-conditional access rather than throwing.
    /// </summary>
    private CategoryDescriptions _CategoryDescriptions;
    private string _Id;
    #endregion
    #region Properties
    public CategoryDescriptions CategoryDescriptions
    {
        get { return _CategoryDescriptions; }
        set { _CategoryDescriptions = value; }
    }

    public string Id
    {
        get { return _Id; }
        set { _Id = value; }
    }

    #endregion
    #region Methods
    /// <summary>
    /// Any other type, a subclass included, returns false because the runtime types must match
    /// exactly.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null || !GetType().Equals(obj.GetType()))
            return false;

        var o = (PlanDetails)obj;

        // Each pair is compared with ==. The ?. operator turns a missing CategoryDescriptions into
        // null for every category, so two details that both lack descriptions are equal. One with
        // descriptions and one without differ as soon as any category on the populated side is
        // non-null.
        if (CategoryDescriptions?.Category1 == o.CategoryDescriptions?.Category1 && CategoryDescriptions?.Category2 == o.CategoryDescriptions?.Category2 &&
            CategoryDescriptions?.Category3 == o.CategoryDescriptions?.Category3 && CategoryDescriptions?.Category4 == o.CategoryDescriptions?.Category4 &&
            CategoryDescriptions?.Category5 == o.CategoryDescriptions?.Category5 && CategoryDescriptions?.Category6 == o.CategoryDescriptions?.Category6 &&
            CategoryDescriptions?.Category7 == o.CategoryDescriptions?.Category7 && CategoryDescriptions?.Category8 == o.CategoryDescriptions?.Category8 &&
            CategoryDescriptions?.Category9 == o.CategoryDescriptions?.Category9 && CategoryDescriptions?.Category10 == o.CategoryDescriptions?.Category10 &&
            CategoryDescriptions?.Category11 == o.CategoryDescriptions?.Category11 && CategoryDescriptions?.Category12 == o.CategoryDescriptions?.Category12 &&
            CategoryDescriptions?.Category13 == o.CategoryDescriptions?.Category13 && CategoryDescriptions?.Category14 == o.CategoryDescriptions?.Category14 &&
            CategoryDescriptions?.Category15 == o.CategoryDescriptions?.Category15 && CategoryDescriptions?.Category16 == o.CategoryDescriptions?.Category16 &&
            CategoryDescriptions?.Category17 == o.CategoryDescriptions?.Category17 && CategoryDescriptions?.Category18 == o.CategoryDescriptions?.Category18 &&
            CategoryDescriptions?.Category19 == o.CategoryDescriptions?.Category19 && CategoryDescriptions?.Category20 == o.CategoryDescriptions?.Category20 &&
            CategoryDescriptions?.Category21 == o.CategoryDescriptions?.Category21 && CategoryDescriptions?.Category22 == o.CategoryDescriptions?.Category22 &&
            CategoryDescriptions?.Category23 == o.CategoryDescriptions?.Category23 && CategoryDescriptions?.Category24 == o.CategoryDescriptions?.Category24 &&
            CategoryDescriptions?.Category25 == o.CategoryDescriptions?.Category25)
        {
            return true;
        }

        return false;
    }
    #endregion
}
