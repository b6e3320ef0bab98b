/*
 * Represents a plan record built on InternalBase, carrying its id, creation time, group, title,
 * channel name and details, plus the ids of its buckets and tasks. Id is overridden and marked
 * with a PrimaryKey attribute. ToString renders the object as JSON through Json.NET, and Equals
 * matches plans by title alone.
 */
using MelveVia.Migrate.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.InternalObjects.TeamPlanner
{
    public class InternalTeamPlan : InternalBase
    {
        private string id;
        /// <summary>
        /// CreatedDateTime starts at DateTimeUtility.EpochTime rather than null, although the
        /// nullable type still lets a caller assign null.
        /// </summary>
        private DateTimeOffset? createdDateTime = DateTimeUtility.EpochTime;
        private string _groupId;
        private string _title;
        private List<string> _bucketIds = new List<string>();
        private List<string> _taskIds = new List<string>();
        private string _channelName;
        private PlanDetails _details;

        public InternalTeamPlan(Configuration configuration, string userId) : base(configuration, userId)
        { }

        public InternalTeamPlan() : base()
        { }

        [PrimaryKey(primaryKey: true)]
        public override string Id { get => id; set => id = value; }

        public DateTimeOffset? CreatedDateTime
        {
            get => createdDateTime;
            set => createdDateTime = value;
        }

        public string GroupId { get => _groupId; set => _groupId = value; }
        public string Title { get => _title; set => _title = value; }
        public List<string> BucketIds { get => _bucketIds; set => _bucketIds = value; }
        public List<string> TaskIds { get => _taskIds; set => _taskIds = value; }
        public string ChannelName { get => _channelName; set => _channelName = value; }
        public PlanDetails Details { get => _details; set => _details = value; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Id and every other property are ignored: plans titled 'Sprint' and 'SPRINT' are equal.
        /// An instance of a derived type never equals a base instance, because the runtime types
        /// must match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !GetType().Equals(obj.GetType()))
            {
                return false;
            }

            InternalTeamPlan itp = (InternalTeamPlan)obj;
            return String.Equals(Title, itp.Title, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
