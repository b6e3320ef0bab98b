/*
 * Represents a plan bucket built on InternalBase, holding its own Id, a separate BucketId, its
 * name and the owning plan's id; ToString serializes it to JSON with Json.NET.
 */
using MelveVia.Migrate.Common;
using Newtonsoft.Json;
using System;

namespace MelveVia.Migrate.Migration.Core.InternalObjects.TeamPlanner
{
    public class InternalTeamPlanBucket : InternalBase
    {
        private string id;
        private string _bucketId;
        private string _name;
        private string _planId;

        public InternalTeamPlanBucket(Configuration configuration, string userId) : base(configuration, userId) { }

        public InternalTeamPlanBucket() : base() { }

        [PrimaryKey(primaryKey: true)]
        public override string Id
        {
            get => id;
            set => id = value;
        }

        public string BucketId { get => _bucketId; set => _bucketId = value; }
        public string Name { get => _name; set => _name = value; }
        public string PlanId { get => _planId; set => _planId = value; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Only Name counts, compared case-insensitively under the invariant culture: buckets named
        /// 'To Do' in two plans are equal despite different PlanId, BucketId and Id. Null or a
        /// different runtime type returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !GetType().Equals(obj.GetType()))
            {
                return false;
            }

            InternalTeamPlanBucket itpb = (InternalTeamPlanBucket)obj;
            return String.Equals(Name, itpb.Name, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
