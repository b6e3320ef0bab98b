/*
 * Models a planner task as a set of field-backed properties and offers two separate comparisons:
 * Equals checks the core schedule, progress and title fields, while DetailsEquals checks the
 * checklist, description, preview type and references. Both depend on the Equals overrides of the
 * nested types, so changing what those types compare changes whether whole tasks match here.
 * ToString renders the task as JSON through Json.NET.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Common;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core.InternalObjects.TeamPlanner;
public class InternalTeamPlanTask : InternalBase
{
    public InternalTeamPlanTask(Configuration configuration, string userId) : base(configuration, userId)
    {
    }

    public InternalTeamPlanTask()
    {
    }

    [PrimaryKey(true)]
    public override string Id { get; set; }

    public TeamPlanAppliedCategories AppliedCategories
    {
        get { return _AppliedCategories; }
        set { _AppliedCategories = value; }
    }

    public string AssigneePriority
    {
        get { return _AssigneePriority; }
        set { _AssigneePriority = value; }
    }

    public string BucketId
    {
        get { return _BucketId; }
        set { _BucketId = value; }
    }

    public string CompletedById
    {
        get { return _CompletedById; }
        set { _CompletedById = value; }
    }

    public string CompletedByEmail
    {
        get { return _CompletedByEmail; }
        set { _CompletedByEmail = value; }
    }

    public string ConversationThreadId
    {
        get { return _ConversationThreadId; }
        set { _ConversationThreadId = value; }
    }

    public string CreatedById
    {
        get { return _CreatedById; }
        set { _CreatedById = value; }
    }

    public string CreatedByEmail
    {
        get { return _CreatedByEmail; }
        set { _CreatedByEmail = value; }
    }

    public DateTimeOffset? StartDateTime
    {
        get { return _StartDateTime; }
        set { _StartDateTime = value; }
    }

    public DateTimeOffset? CompletedDateTime
    {
        get { return _CompletedDateTime; }
        set { _CompletedDateTime = value; }
    }

    public DateTimeOffset? CreatedDateTime
    {
        get { return _CreatedDateTime; }
        set { _CreatedDateTime = value; }
    }

    public DateTimeOffset? DueDateTime
    {
        get { return _DueDateTime; }
        set { _DueDateTime = value; }
    }

    public int PercentComplete
    {
        get { return _PercentComplete; }
        set { _PercentComplete = value; }
    }

    public string PlanId
    {
        get { return _PlanId; }
        set { _PlanId = value; }
    }

    public string Title
    {
        get { return _Title; }
        set { _Title = value; }
    }

    public string Description
    {
        get { return _Description; }
        set { _Description = value; }
    }

    public int PreviewType
    {
        get { return _PreviewType; }
        set { _PreviewType = value; }
    }

    public int Priority
    {
        get { return _Priority; }
        set { _Priority = value; }
    }

    public List<TeamPlanAssignment> Assignments
    {
        get { return _Assignments; }
        set { _Assignments = value; }
    }

    public List<TeamPlanChecklistItem> Checklist
    {
        get { return _Checklist; }
        set { _Checklist = value; }
    }

    public List<TeamPlanReference> Refs
    {
        get { return _Refs; }
        set { _Refs = value; }
    }

    /// <summary>
    /// Serializes every public property, nested lists included, so the output grows with the number
    /// of checklist items, assignments and references.
    /// </summary>
    public override string ToString()
    {
        return JsonConvert.SerializeObject(this);
    }

    private string _PlanId;
    private string _AssigneePriority;
    private string _BucketId;
    private string _CompletedById;
    private string _CompletedByEmail;
    private string _ConversationThreadId;
    private string _CreatedById;
    private string _CreatedByEmail;
    private DateTimeOffset? _StartDateTime;
    private DateTimeOffset? _CompletedDateTime;
    private DateTimeOffset? _CreatedDateTime;
    private DateTimeOffset? _DueDateTime;
    private int _PercentComplete;
    private string _Title;
    private string _Description;
    private int _PreviewType;
    private int _Priority;
    /// <summary>
    /// The category set and the three lists start as empty instances, so a newly built task can be
    /// compared or serialized without null checks. The setters still accept null, and a null
    /// category set, checklist or reference list then makes Equals or DetailsEquals throw.
    /// </summary>
    private TeamPlanAppliedCategories _AppliedCategories = new TeamPlanAppliedCategories();
    private List<TeamPlanAssignment> _Assignments = new List<TeamPlanAssignment>();
    private List<TeamPlanChecklistItem> _Checklist = new List<TeamPlanChecklistItem>();
    private List<TeamPlanReference> _Refs = new List<TeamPlanReference>();

    /// <summary>
    /// Ids, bucket, plan, creator, completion fields, description and all lists are left out, so
    /// two tasks with different Ids still count as equal when the compared fields agree.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null || !GetType().Equals(obj.GetType()))
            return false;

        var o = (InternalTeamPlanTask)obj;

        // Title matches ignoring case under the invariant culture, so "Draft" and "DRAFT" are
        // equal. The nullable dates are equal when both are null and unequal when only one is.
        return AppliedCategories.Equals(o.AppliedCategories) && (DueDateTime == o.DueDateTime &&
                                                                 PercentComplete == o.PercentComplete && (StartDateTime == o.StartDateTime &&
                                                                 String.Equals(Title, o.Title, StringComparison.InvariantCultureIgnoreCase) &&
                                                                 Priority == o.Priority));
    }

    /// <summary>
    /// Sorting both sides first makes item order irrelevant: checklists [B, a] and [a, B] both sort
    /// to a, B and then match pairwise through TeamPlanChecklistItem.Equals. A null argument
    /// throws.
    /// </summary>
    public bool DetailsEquals(InternalTeamPlanTask o)
    {
        // References are handled the same way, sorted by Alias and matched through
        // TeamPlanReference.Equals, which looks only at alias and type.
        return
            Checklist.OrderBy(c => c.Title)
                .SequenceEqual(o.Checklist.OrderBy(c => c.Title))
            && String.Equals(Description, o.Description, StringComparison.InvariantCultureIgnoreCase)
            && PreviewType == o.PreviewType
            &&
            Refs.OrderBy(c => c.Alias)
                .SequenceEqual(o.Refs.OrderBy(c => c.Alias));
    }
}
