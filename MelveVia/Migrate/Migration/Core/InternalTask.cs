/*
 * Models a task as a repeating item with attachments, holding scheduling, progress, ownership and
 * billing details as plain properties. Most members start at non-null defaults: strings empty,
 * both string lists empty, Sensitivity and Importance at None, and the three dates at
 * DateTimeUtility.EpochTime, while Status gets its enum zero value. Children carries
 * NotPersistable and ParentId does not, so only ParentId is meant to keep a parent link when the
 * task is stored. No setter checks or couples values, so Completed, Status, CompletedDate and
 * PercentageComplete agree only when whoever fills them keeps them in step.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
   public class InternalTask : InternalRepeatingItem, IRepeatingItem, IHasAttachments
   {
      /// <summary>
      /// True when the task has a recurrence pattern that enforces each time the 
      /// task is due, based on when it was completed.
      /// </summary>
      private bool _slidingRecurrence = false;
      public bool SlidingRecurrence
      {
         get { return _slidingRecurrence; }
         set { _slidingRecurrence = value; }
      }

      /// <summary>
      /// When the task was created by a parent.
      /// </summary>
      private System.Collections.Generic.List<InternalTask> _children = new System.Collections.Generic.List<InternalTask>();
      /// <summary>
      /// Excluded from persistence; the list starts empty and holds only the tasks that callers add
      /// to it in memory.
      /// </summary>
      [NotPersistable]
      public System.Collections.Generic.List<InternalTask> Children
      {
         get { return _children; }
         set { _children = value; }
      }

      private string _position = string.Empty;
      public System.String Position
      {
         get { return _position; }
         set { _position = value; }
      }

      /// <summary>
      /// Estimated amount of work required for this task.
      /// </summary>
      private int _totalWork = 0;
      public int TotalWork
      {
         get { return _totalWork; }
         set { _totalWork = value; }
      }

      private Sensitivity _sensitivity = Sensitivity.None;
      public Sensitivity Sensitivity
      {
         get { return _sensitivity; }
         set { _sensitivity = value; }
      }

      private string _mileage = string.Empty;
      /// <summary>
      /// One mileage unit.
      /// </summary>
      public string Mileage
      {
         get { return _mileage; }
         set { _mileage = value; }
      }

      private bool _isTeamTask = false;
      /// <summary>
      /// True when the task is tracked by a task owner
      /// and updates are sent to assignees.
      /// </summary>
      public bool IsTeamTask
      {
         get { return _isTeamTask; }
         set { _isTeamTask = value; }
      }

      private Importance _importance = Importance.None;
      public Importance Importance
      {
         get { return _importance; }
         set { _importance = value; }
      }

      /// <summary>
      /// Contacts and Companies start as empty lists, but their setters accept any replacement,
      /// null included.
      /// </summary>
      private List<string> _contacts = new List<string>();
      public List<string> Contacts
      {
         get { return _contacts; }
         set { _contacts = value; }
      }

      private List<string> _companies = new List<string>();
      public List<string> Companies
      {
         get { return _companies; }
         set { _companies = value; }
      }

      private string _comment = string.Empty;
      public string Comment
      {
         get { return _comment; }
         set { _comment = value; }
      }

      private string _billingInformation = string.Empty;
      public string BillingInformation
      {
         get { return _billingInformation; }
         set { _billingInformation = value; }
      }

      /// <summary>
      /// Total amount of time spent on <see cref="TotalWork"/> so far.
      /// </summary>
      private int _actualWork = 0;
      /// <summary>
      /// Not capped by TotalWork: 120 here against a TotalWork of 100 is stored as given.
      /// </summary>
      public int ActualWork
      {
         get { return _actualWork; }
         set { _actualWork = value; }
      }

      /// <summary>
      /// 0 to 1.
      /// </summary>
      private double _percentageComplete = 0;
      /// <summary>
      /// A fraction rather than a percent, so half done is 0.5, not 50; the setter does not clamp,
      /// so keeping the range is up to callers.
      /// </summary>
      public double PercentageComplete
      {
         get { return _percentageComplete; }
         set { _percentageComplete = value; }
      }

      /// <summary>
      /// No initializer, so a new task holds TaskStatus's zero value until set.
      /// </summary>
      private TaskStatus _status;
      public TaskStatus Status
      {
         get { return _status; }
         set { _status = value; }
      }

      private bool _completed = false;
      public bool Completed
      {
         get { return _completed; }
         set { _completed = value; }
      }

      /// <summary>
      /// EpochTime, not DateTime.MinValue, marks an unset date here; test against
      /// DateTimeUtility.EpochTime rather than default(DateTime) to see whether a date was filled.
      /// </summary>
      private System.DateTime _completedDate = Common.DateTimeUtility.EpochTime;
      public System.DateTime CompletedDate
      {
         get { return _completedDate; }
         set { _completedDate = value; }
      }

      private System.DateTime _updatedDate = Common.DateTimeUtility.EpochTime;
      public System.DateTime UpdatedDate
      {
         get { return _updatedDate; }
         set { _updatedDate = value; }
      }

      private string _parentId = string.Empty;
      public string ParentId
      {
         get { return _parentId; }
         set { _parentId = value; }
      }

      private System.DateTime _reminderDate = Common.DateTimeUtility.EpochTime;
      /// <summary>
      /// Gets or sets the reminder date
      /// </summary>
      public System.DateTime ReminderDate
      {
         get { return _reminderDate; }
         set { _reminderDate = value; }
      }

      private string _etag = string.Empty;
      public string Etag
      {
         get { return _etag; }
         set { _etag = value; }
      }

      /// <summary>
      /// Hands configuration and userId to InternalRepeatingItem; every other property keeps the
      /// field defaults above.
      /// </summary>
      public InternalTask(Configuration configuration, string userId)
          : base(configuration, userId)
      {
         SlidingRecurrence = false;
      }     

      public void AddCc(string cc) { }
      public void AddTo(string to) { }
   }
}
