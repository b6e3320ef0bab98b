/*
 * Converts Microsoft Graph Planner objects (plans, buckets, tasks, task details and a Teams tab)
 * to and from the program's internal export records, and builds partial update objects from a
 * source/destination pair. The export methods store missing Graph values as sentinels: EpochTime
 * for dates, -1 for numbers and preview type, and empty strings for ids. The import and update
 * methods treat those sentinels as "not set" and leave the matching Graph property unassigned.
 * User identities travel as e-mail addresses: export resolves source ids to e-mails, and import
 * resolves e-mails back to destination ids through user dictionaries the caller supplies.
 * Checklist items and references arrive as untyped Kiota data and are rebuilt through a JSON round
 * trip; references are written back only when a migrated document can be found for them.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects.TeamPlanner;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions.Serialization;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Web;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group
{
    /// <summary>
    /// Holds no mutable state beyond the configuration and optional user id given at construction,
    /// so one instance can build any number of objects; both values go to every internal record it
    /// creates and to the user and document lookups.
    /// </summary>
    public class TeamPlanBuilder : ITeamPlanBuilder
    {
        private readonly Configuration configuration;
        private readonly string userId;
        public const string TEAM_PLAN_TAB_WEBSITE_URL_FORMAT = "https://tasks.office.com/{0}/Home/PlannerFrame?page=7&planId={1}";
        public const string TEAM_PLAN_TAB_ODATA_BIND_FORMAT = "https://graph.microsoft.com/v1.0/appCatalogs/teamsApps/{0}";
        public const string TEAM_PLANNER_APP_ID = "com.microsoft.teamspace.tab.planner";
        private readonly NLog.Logger logger = NLog.LogManager.GetLogger(StringDecoder.DecodeString(-136750987));
        /// <summary>
        /// Seven from/to string pairs passed to StringUtil.ApplyCustomConversions, used only to
        /// build one of the candidate locations for a reference URL during reference import.
        /// </summary>
        private readonly string[,] urlConversions = new string[,]
        {
            { StringDecoder.DecodeString(-136751005), StringDecoder.DecodeString(-136761526) },
            { StringDecoder.DecodeString(-136743870), StringDecoder.DecodeString(-136764059) },
            { StringDecoder.DecodeString(-136743884), StringDecoder.DecodeString(-136757279) },
            { StringDecoder.DecodeString(-136751019), StringDecoder.DecodeString(-136751025) },
            { StringDecoder.DecodeString(-136751033), StringDecoder.DecodeString(-136751047) },
            { StringDecoder.DecodeString(-136751055), StringDecoder.DecodeString(-136751061) },
            { StringDecoder.DecodeString(-136744697), StringDecoder.DecodeString(-136743890) }
        };

        /// <summary>
        /// Leaves userId null, so internal records and the migrated-document lookup receive null as
        /// their user id.
        /// </summary>
        public TeamPlanBuilder(Configuration configuration)
        {
            ThrowIf.Argument.IsNull(configuration, StringDecoder.DecodeString(-136757287));
            this.configuration = configuration;
        }
        /// <summary>
        /// userId is not checked and may be null or empty.
        /// </summary>
        public TeamPlanBuilder(Configuration configuration, string userId)
        {
            ThrowIf.Argument.IsNull(configuration, StringDecoder.DecodeString(-136757287));
            this.configuration = configuration;
            this.userId = userId;
        }
        /// <summary>
        /// Null bucket or task id lists become empty lists, so consumers can enumerate them without
        /// null checks, and a missing creation date becomes DateTimeUtility.EpochTime.
        /// teamPlan.Details is converted at once and must already be loaded on the plan.
        /// </summary>
        public InternalTeamPlan BuildInternalTeamPlanExport(PlannerPlan teamPlan, List<string> bucketIds, List<string> taskIds)
        {
            ThrowIf.Argument.IsNull(teamPlan, StringDecoder.DecodeString(-136751069));
            InternalTeamPlan internalTeamPlan = new InternalTeamPlan(configuration, userId)
            {
                Id = teamPlan.Id,
                CreatedDateTime = teamPlan.CreatedDateTime ?? DateTimeUtility.EpochTime,
                GroupId = teamPlan.Owner,
                Title = teamPlan.Title,
                BucketIds = bucketIds ?? new List<string>(),
                TaskIds = taskIds ?? new List<string>(),
                Details = BuildTeamPlanDetailsExport(teamPlan.Details)
            };
            return internalTeamPlan;
        }
        /// <summary>
        /// Copies all 25 category labels one for one; plannerPlanDetails and its
        /// CategoryDescriptions must both be non-null for the property reads to succeed.
        /// </summary>
        public PlanDetails BuildTeamPlanDetailsExport(PlannerPlanDetails plannerPlanDetails)
        {
            CategoryDescriptions categoryDescriptions = new CategoryDescriptions
            {
                Category1 = plannerPlanDetails.CategoryDescriptions.Category1,
                Category10 = plannerPlanDetails.CategoryDescriptions.Category10,
                Category11 = plannerPlanDetails.CategoryDescriptions.Category11,
                Category12 = plannerPlanDetails.CategoryDescriptions.Category12,
                Category13 = plannerPlanDetails.CategoryDescriptions.Category13,
                Category14 = plannerPlanDetails.CategoryDescriptions.Category14,
                Category15 = plannerPlanDetails.CategoryDescriptions.Category15,
                Category16 = plannerPlanDetails.CategoryDescriptions.Category16,
                Category17 = plannerPlanDetails.CategoryDescriptions.Category17,
                Category18 = plannerPlanDetails.CategoryDescriptions.Category18,
                Category19 = plannerPlanDetails.CategoryDescriptions.Category19,
                Category2 = plannerPlanDetails.CategoryDescriptions.Category2,
                Category20 = plannerPlanDetails.CategoryDescriptions.Category20,
                Category21 = plannerPlanDetails.CategoryDescriptions.Category21,
                Category22 = plannerPlanDetails.CategoryDescriptions.Category22,
                Category23 = plannerPlanDetails.CategoryDescriptions.Category23,
                Category24 = plannerPlanDetails.CategoryDescriptions.Category24,
                Category25 = plannerPlanDetails.CategoryDescriptions.Category25,
                Category3 = plannerPlanDetails.CategoryDescriptions.Category3,
                Category4 = plannerPlanDetails.CategoryDescriptions.Category4,
                Category5 = plannerPlanDetails.CategoryDescriptions.Category5,
                Category6 = plannerPlanDetails.CategoryDescriptions.Category6,
                Category7 = plannerPlanDetails.CategoryDescriptions.Category7,
                Category8 = plannerPlanDetails.CategoryDescriptions.Category8,
                Category9 = plannerPlanDetails.CategoryDescriptions.Category9
            };
            PlanDetails planDetails = new PlanDetails
            {
                CategoryDescriptions = categoryDescriptions
            };
            return planDetails;
        }

        /// <summary>
        /// The import counterpart of BuildTeamPlanDetailsExport, producing Graph category
        /// descriptions from the internal PlanDetails; the same non-null preconditions apply.
        /// </summary>
        public PlannerPlanDetails BuildTeamPlanDetailsImport(PlanDetails plannerPlanDetails)
        {
            PlannerCategoryDescriptions categoryDescriptions = new PlannerCategoryDescriptions
            {
                Category1 = plannerPlanDetails.CategoryDescriptions.Category1,
                Category10 = plannerPlanDetails.CategoryDescriptions.Category10,
                Category11 = plannerPlanDetails.CategoryDescriptions.Category11,
                Category12 = plannerPlanDetails.CategoryDescriptions.Category12,
                Category13 = plannerPlanDetails.CategoryDescriptions.Category13,
                Category14 = plannerPlanDetails.CategoryDescriptions.Category14,
                Category15 = plannerPlanDetails.CategoryDescriptions.Category15,
                Category16 = plannerPlanDetails.CategoryDescriptions.Category16,
                Category17 = plannerPlanDetails.CategoryDescriptions.Category17,
                Category18 = plannerPlanDetails.CategoryDescriptions.Category18,
                Category19 = plannerPlanDetails.CategoryDescriptions.Category19,
                Category2 = plannerPlanDetails.CategoryDescriptions.Category2,
                Category20 = plannerPlanDetails.CategoryDescriptions.Category20,
                Category21 = plannerPlanDetails.CategoryDescriptions.Category21,
                Category22 = plannerPlanDetails.CategoryDescriptions.Category22,
                Category23 = plannerPlanDetails.CategoryDescriptions.Category23,
                Category24 = plannerPlanDetails.CategoryDescriptions.Category24,
                Category25 = plannerPlanDetails.CategoryDescriptions.Category25,
                Category3 = plannerPlanDetails.CategoryDescriptions.Category3,
                Category4 = plannerPlanDetails.CategoryDescriptions.Category4,
                Category5 = plannerPlanDetails.CategoryDescriptions.Category5,
                Category6 = plannerPlanDetails.CategoryDescriptions.Category6,
                Category7 = plannerPlanDetails.CategoryDescriptions.Category7,
                Category8 = plannerPlanDetails.CategoryDescriptions.Category8,
                Category9 = plannerPlanDetails.CategoryDescriptions.Category9
            };
            PlannerPlanDetails planDetails = new PlannerPlanDetails
            {
                CategoryDescriptions = categoryDescriptions
            };
            return planDetails;
        }
        
        /// <summary>
        /// Carries only the title, owner and category descriptions. The source plan id and creation
        /// date are not copied, and Owner is the destination group id rather than the exported
        /// GroupId.
        /// </summary>
        public PlannerPlan BuildTeamPlanImport(InternalTeamPlan internalTeamPlan, string destinationGroupId)
        {
            ThrowIf.Argument.IsNull(internalTeamPlan, StringDecoder.DecodeString(-136751086));
            ThrowIf.Argument.IsEmpty(destinationGroupId, StringDecoder.DecodeString(-136744788));
            PlannerPlan plannerPlan = new PlannerPlan
            {
                Title = internalTeamPlan.Title,
                Owner = destinationGroupId,
                Details = BuildTeamPlanDetailsImport(internalTeamPlan.Details)
            };
            return plannerPlan;
        }
        /// <summary>
        /// Returns a PlannerPlan on which only changed properties are set. Titles that differ only
        /// in letter case count as equal, so "Q3 Plan" against "q3 plan" leaves Title null and a
        /// case-only rename is not carried over.
        /// </summary>
        public PlannerPlan BuildTeamPlanUpdate(InternalTeamPlan sourceTeamPlan, InternalTeamPlan destinationTeamPlan)
        {
            ThrowIf.Argument.IsNull(sourceTeamPlan, StringDecoder.DecodeString(-136749063));
            ThrowIf.Argument.IsNull(destinationTeamPlan, StringDecoder.DecodeString(-136749082));
            // Starting from an empty object keeps every unchanged property null.
            PlannerPlan plannerPlan = new PlannerPlan();
            if (!string.Equals(sourceTeamPlan.Title, destinationTeamPlan.Title, StringComparison.InvariantCultureIgnoreCase))

            {
                plannerPlan.Title = sourceTeamPlan.Title;
            }
            return plannerPlan;
        }
        /// <summary>
        /// allSourceUsers maps source user ids to user records and turns assignee, creator and
        /// completer ids into e-mail addresses that can be matched in the destination. Missing
        /// Graph values are stored as sentinels (EpochTime, -1, empty string), so the import side
        /// can tell "unset" apart from a real value. A missing AssigneePriority falls back to the
        /// same string that CreateOrder(1) returns.
        /// </summary>
        public InternalTeamPlanTask BuildInternalTeamPlanTaskExport(PlannerTask teamPlanTask, IDictionary<string, UserGroupDetailed> allSourceUsers)
        {
            ThrowIf.Argument.IsNull(teamPlanTask, StringDecoder.DecodeString(-136749112));
            ThrowIf.Argument.IsNull(allSourceUsers, StringDecoder.DecodeString(-136753158));
            InternalTeamPlanTask internalTeamPlanTask = new InternalTeamPlanTask(configuration, userId)
            {
                Id = teamPlanTask.Id,
                AppliedCategories = BuildAppliedCategoriesExport(teamPlanTask.AppliedCategories),
                AssigneePriority = !string.IsNullOrEmpty(teamPlanTask.AssigneePriority) ? teamPlanTask.AssigneePriority : StringDecoder.DecodeString(-136749125),
                Assignments = BuildAssignmentsExport(teamPlanTask.Assignments, allSourceUsers),
                BucketId = teamPlanTask.BucketId,
                Checklist = BuildTeamPlanChecklistExport(teamPlanTask.Details?.Checklist),
                CompletedById = teamPlanTask.CompletedBy?.User?.Id ?? string.Empty,
                CompletedDateTime = teamPlanTask.CompletedDateTime ?? DateTimeUtility.EpochTime,
                ConversationThreadId = teamPlanTask.ConversationThreadId ?? string.Empty,
                CreatedById = teamPlanTask.CreatedBy?.User?.Id ?? string.Empty,
                CreatedDateTime = teamPlanTask.CreatedDateTime ?? DateTimeUtility.EpochTime,
                Description = teamPlanTask.Details?.Description ?? string.Empty,
                DueDateTime = teamPlanTask.DueDateTime ?? DateTimeUtility.EpochTime,
                PercentComplete = teamPlanTask.PercentComplete ?? -1,
                PlanId = teamPlanTask.PlanId,
                StartDateTime = teamPlanTask.StartDateTime ?? DateTimeUtility.EpochTime,
                Title = teamPlanTask.Title,
                PreviewType = teamPlanTask.PreviewType.HasValue ? (int)teamPlanTask.PreviewType.Value : -1,
                Refs = BuildTeamPlanReferenceExport(teamPlanTask.Details?.References),
                Priority = teamPlanTask.Priority ?? -1
            };

            // The e-mails are resolved after the object is built; an unresolved or null id yields
            // an empty string rather than null, which the import side tests with IsNullOrEmpty.
            string createdByEmailByUniqueId = TeamsUserResolver.ResolveUserEmailByUniqueId(teamPlanTask.CreatedBy?.User?.Id, allSourceUsers);
            internalTeamPlanTask.CreatedByEmail = !string.IsNullOrEmpty(createdByEmailByUniqueId) ? createdByEmailByUniqueId : string.Empty;
            string completedByEmailByUniqueId = TeamsUserResolver.ResolveUserEmailByUniqueId(teamPlanTask.CompletedBy?.User?.Id, allSourceUsers);
            internalTeamPlanTask.CompletedByEmail = !string.IsNullOrEmpty(completedByEmailByUniqueId) ? completedByEmailByUniqueId : string.Empty;

            return internalTeamPlanTask;
        }
        /// <summary>
        /// Builds only the task itself. Checklist, description, references and preview type go
        /// through BuildTeamTaskDetailsImport in a separate step. The three board-format objects
        /// are created empty, and the export sentinels (-1, EpochTime) leave the matching
        /// properties unset.
        /// </summary>
        public PlannerTask BuildTeamTaskImport(InternalTeamPlanTask internalTeamPlanTask, string destinationPlanId, string destinationBucketId, IDictionary<string, UserGroupDetailed> allDestinationUsers)
        {
            ThrowIf.Argument.IsNull(internalTeamPlanTask, StringDecoder.DecodeString(-136749140));
            ThrowIf.Argument.IsNull(destinationPlanId, StringDecoder.DecodeString(-136749161));
            ThrowIf.Argument.IsNull(destinationBucketId, StringDecoder.DecodeString(-136749185));
            ThrowIf.Argument.IsNull(allDestinationUsers, StringDecoder.DecodeString(-136749215));
            PlannerTask plannerTask = new PlannerTask
            {
                Title = internalTeamPlanTask.Title,
                PlanId = destinationPlanId,
                BucketId = destinationBucketId,
                BucketTaskBoardFormat = new PlannerBucketTaskBoardTaskFormat(),
                ProgressTaskBoardFormat = new PlannerProgressTaskBoardTaskFormat(),
                AssignedToTaskBoardFormat = new PlannerAssignedToTaskBoardTaskFormat(),
            };

            // -1 is the export sentinel for "no priority".
            if (internalTeamPlanTask.Priority != -1)
            {
                plannerTask.Priority = internalTeamPlanTask.Priority;
            }

            // Passing null as the destination categories means no keys are added as false, so only
            // the categories present in the export are set.
            plannerTask.AppliedCategories = BuildTeamAppliedCategoriesImport(internalTeamPlanTask.AppliedCategories, null);

            plannerTask.Assignments = BuildAssignmentsImport(internalTeamPlanTask.Assignments, allDestinationUsers);
            // Creator and completer are set only when their e-mail resolves to a destination user
            // id; otherwise the property stays unset.
            if (!string.IsNullOrEmpty(internalTeamPlanTask.CreatedByEmail))
            {
                string createdUserId = TeamsUserResolver.ResolveUserIdByEmail(configuration, internalTeamPlanTask.CreatedByEmail, allDestinationUsers, true);
                if (!string.IsNullOrEmpty(createdUserId))
                {
                    plannerTask.CreatedBy = new IdentitySet
                    {
                        User = new Identity { Id = createdUserId, OdataType = StringDecoder.DecodeString(-136749237) }
                    };
                }
            }
            if (!string.IsNullOrEmpty(internalTeamPlanTask.CompletedByEmail))
            {
                string completedUserId = TeamsUserResolver.ResolveUserIdByEmail(configuration, internalTeamPlanTask.CompletedByEmail, allDestinationUsers, true);
                if (!string.IsNullOrEmpty(completedUserId))
                {
                    plannerTask.CompletedBy = new IdentitySet
                    {
                        User = new Identity { Id = completedUserId, OdataType = StringDecoder.DecodeString(-136749237) }
                    };
                }
            }
            // EpochTime marks a date that was missing at export. Such dates are not assigned, and
            // the same rule applies to StartDateTime below.
            if (internalTeamPlanTask.DueDateTime != DateTimeUtility.EpochTime)
            {
                plannerTask.DueDateTime = internalTeamPlanTask.DueDateTime;
            }
            if (internalTeamPlanTask.PercentComplete != -1)
            {
                plannerTask.PercentComplete = internalTeamPlanTask.PercentComplete;
            }
            if (internalTeamPlanTask.StartDateTime != DateTimeUtility.EpochTime)
            {
                plannerTask.StartDateTime = internalTeamPlanTask.StartDateTime;
            }
            return plannerTask;
        }
        /// <summary>
        /// oldDetails supplies the destination's existing checklist, whose items are replaced, and
        /// its current preview type, so preview type is set only when it differs. oldDetails is
        /// read for that comparison whenever the exported preview type is not -1, so callers must
        /// pass a non-null value in that case.
        /// </summary>
        public PlannerTaskDetails BuildTeamTaskDetailsImport(InternalTeamPlanTask srcInternalTeamPlanTask, PlannerTaskDetails oldDetails)
        {
            ThrowIf.Argument.IsNull(srcInternalTeamPlanTask, StringDecoder.DecodeString(-136749270));
            PlannerTaskDetails plannerTaskDetails = new PlannerTaskDetails()
            {
                Checklist = BuildTeamPlanChecklistImport(srcInternalTeamPlanTask.Checklist, oldDetails),
                References = BuildTeamPlanReferenceImport(srcInternalTeamPlanTask.Refs)
            };
            // An empty description is not assigned, so it cannot clear an existing destination
            // description.
            if (!string.IsNullOrEmpty(srcInternalTeamPlanTask.Description))
            {
                plannerTaskDetails.Description = srcInternalTeamPlanTask.Description;
            }
            // Example: an exported preview type of -1 skips the comparison entirely and never
            // touches oldDetails.
            if (srcInternalTeamPlanTask.PreviewType != -1 && (PlannerPreviewType)srcInternalTeamPlanTask.PreviewType != oldDetails.PreviewType)
            {
                plannerTaskDetails.PreviewType = (PlannerPreviewType)srcInternalTeamPlanTask.PreviewType;
            }
            return plannerTaskDetails;
        }

        /// <summary>
        /// Id and BucketId both take the Graph bucket id.
        /// </summary>
        public InternalTeamPlanBucket BuildInternalTeamPlanBucketExport(PlannerBucket teamPlanBucket)
        {
            ThrowIf.Argument.IsNull(teamPlanBucket, StringDecoder.DecodeString(-136749304));
            InternalTeamPlanBucket internalTeamPlanBucket = new InternalTeamPlanBucket(configuration, userId)
            {
                Id = teamPlanBucket.Id,
                BucketId = teamPlanBucket.Id,
                Name = teamPlanBucket.Name,
                PlanId = teamPlanBucket.PlanId
            };
            return internalTeamPlanBucket;
        }

        /// <summary>
        /// Carries only the name and the destination plan id; the source bucket id is not copied.
        /// </summary>
        public PlannerBucket BuildTeamBucketImport(InternalTeamPlanBucket internalTeamPlanBucket, string destinationPlanId)
        {
            ThrowIf.Argument.IsNull(internalTeamPlanBucket, StringDecoder.DecodeString(-136749323));
            ThrowIf.Argument.IsEmpty(destinationPlanId, StringDecoder.DecodeString(-136749161));
            PlannerBucket plannerBucket = new PlannerBucket
            {
                Name = internalTeamPlanBucket.Name,
                PlanId = destinationPlanId
            };
            return plannerBucket;
        }


        /// <summary>
        /// Uses the same case-insensitive rule as the plan title: a name is placed on the returned
        /// partial bucket only when it differs by more than letter case.
        /// </summary>
        public PlannerBucket BuildTeamBucketUpdate(InternalTeamPlanBucket sourceBucket, InternalTeamPlanBucket destinationBucket)
        {
            ThrowIf.Argument.IsNull(sourceBucket, StringDecoder.DecodeString(-136749350));
            ThrowIf.Argument.IsNull(destinationBucket, StringDecoder.DecodeString(-136749371));
            PlannerBucket plannerBucket = new PlannerBucket();
            if (!string.Equals(sourceBucket.Name, destinationBucket.Name, StringComparison.InvariantCultureIgnoreCase))

            {
                plannerBucket.Name = sourceBucket.Name;
            }
            return plannerBucket;
        }
        /// <summary>
        /// Builds a partial task holding only the properties that differ between the exported
        /// source and the destination record. Source dates and percent complete that hold export
        /// sentinels are never assigned, so an unset source value does not clear a destination
        /// value. Assignments are compared through CompareAssignments by e-mail, not by id, because
        /// the ids differ between source and destination.
        /// </summary>
        public PlannerTask BuildTeamTaskUpdate(InternalTeamPlanTask sourceTask, InternalTeamPlanTask destinationTask, IDictionary<string, UserGroupDetailed> allUsers)
        {
            ThrowIf.Argument.IsNull(sourceTask, StringDecoder.DecodeString(-136749395));
            ThrowIf.Argument.IsNull(destinationTask, StringDecoder.DecodeString(-136749410));
            ThrowIf.Argument.IsNull(allUsers, StringDecoder.DecodeString(-136753409));
            PlannerTask plannerTask = new PlannerTask();

            // When categories differ, the destination's categories are passed too, so a category
            // set on the destination but absent from the source is included as false.
            if (!sourceTask.AppliedCategories.Equals(destinationTask.AppliedCategories))
            {
                plannerTask.AppliedCategories = BuildTeamAppliedCategoriesImport(sourceTask.AppliedCategories, destinationTask.AppliedCategories);
            }
            // If the assignments differ, the full source list is re-resolved against allUsers and
            // replaces the set; only resolvable users are included.
            if (!CompareAssignments(sourceTask.Assignments, destinationTask.Assignments))
            {
                plannerTask.Assignments = BuildAssignmentsImport(sourceTask.Assignments, allUsers);
            }
            if (sourceTask.DueDateTime != DateTimeUtility.EpochTime && sourceTask.DueDateTime != destinationTask.DueDateTime)
            {
                plannerTask.DueDateTime = sourceTask.DueDateTime;
            }
            if (sourceTask.PercentComplete != -1 && sourceTask.PercentComplete != destinationTask.PercentComplete)
            {
                plannerTask.PercentComplete = sourceTask.PercentComplete;
            }
            if (sourceTask.StartDateTime != DateTimeUtility.EpochTime && sourceTask.StartDateTime != destinationTask.StartDateTime)
            {
                plannerTask.StartDateTime = sourceTask.StartDateTime;
            }
            if (!string.Equals(sourceTask.Title, destinationTask.Title, StringComparison.InvariantCultureIgnoreCase))

            {
                plannerTask.Title = sourceTask.Title;
            }
            if (sourceTask.Priority != destinationTask.Priority)
            {
                plannerTask.Priority = sourceTask.Priority;
            }
            if (sourceTask.PreviewType != -1 && sourceTask.PreviewType != destinationTask.PreviewType)
            {
                plannerTask.PreviewType = (PlannerPreviewType)sourceTask.PreviewType;
            }
            return plannerTask;
        }


        /// <summary>
        /// Builds partial task details. The checklist and references are rebuilt whole when they
        /// differ, while description and preview type are set only when they change.
        /// </summary>
        public PlannerTaskDetails BuildTeamTaskDetailsUpdate(InternalTeamPlanTask sourceTask, InternalTeamPlanTask destinationTask, PlannerTaskDetails destinationTaskDetails, IDictionary<string, UserGroupDetailed> allUsers)
        {
            ThrowIf.Argument.IsNull(sourceTask, StringDecoder.DecodeString(-136749395));
            ThrowIf.Argument.IsNull(destinationTask, StringDecoder.DecodeString(-136749410));
            ThrowIf.Argument.IsNull(allUsers, StringDecoder.DecodeString(-136753409));
            PlannerTaskDetails plannerTaskDetails = new PlannerTaskDetails();


            // destinationTaskDetails provides the live checklist. Its existing keys are set to
            // null and new items are added to that same object, so the caller's instance is
            // modified.
            if (!sourceTask.Checklist.Equals(destinationTask.Checklist))
            {
                plannerTaskDetails.Checklist = BuildTeamPlanChecklistImport(sourceTask.Checklist, destinationTaskDetails);
            }

            // Unlike the import path, a change to an empty source description is assigned here;
            // differences only in letter case are ignored.
            if (!string.Equals(sourceTask.Description, destinationTask.Description, StringComparison.InvariantCultureIgnoreCase))

            {
                plannerTaskDetails.Description = sourceTask.Description;
            }
            if (sourceTask.PreviewType != -1 && sourceTask.PreviewType != destinationTask.PreviewType)
            {
                plannerTaskDetails.PreviewType = (PlannerPreviewType)sourceTask.PreviewType;
            }
            // The rebuilt references keep only entries whose documents are found among migrated
            // records, so unmatched references drop out.
            if (!sourceTask.Refs.Equals(destinationTask.Refs))
            {
                plannerTaskDetails.References = BuildTeamPlanReferenceImport(sourceTask.Refs);
            }

            return plannerTaskDetails;
        }

        /// <summary>
        /// See https://learn.microsoft.com/en-us/graph/api/team-post-tabs?view=graph-rest-beta#example-3-add-a-tabinstance-to-the-a-team-with-odata-binding
        /// </summary>
        public TeamsTab BuildTeamPlanTabImport(string tenantName, string planId, string displayName)
        {
            // All three arguments must be non-empty, because tenantName and planId are formatted
            // into the tab address and displayName becomes the tab name.
            ThrowIf.Argument.IsEmpty(tenantName, StringDecoder.DecodeString(-136749436));

            ThrowIf.Argument.IsEmpty(planId, StringDecoder.DecodeString(-136749451));
            ThrowIf.Argument.IsEmpty(displayName, StringDecoder.DecodeString(-136749462));
            // The same address is used for the website, content and remove URLs below, and
            // EntityId is the plan id.
            string planWebsiteUrl = string.Format(StringDecoder.DecodeString(-136749484), tenantName, planId);
            // The single AdditionalData entry is built only from fixed strings and does not depend
            // on the arguments.
            TeamsTab teamsTab = new TeamsTab
            {
                DisplayName = displayName,
                Configuration = new TeamsTabConfiguration
                {
                    EntityId = planId, WebsiteUrl = planWebsiteUrl, RemoveUrl = planWebsiteUrl, ContentUrl = planWebsiteUrl
                },
                AdditionalData = new Dictionary<string, object>
                {
                    {
                        StringDecoder.DecodeString(-136741193), string.Format(StringDecoder.DecodeString(-136749549), StringDecoder.DecodeString(-136749620))
                    }
                }
            };

            return teamsTab;
        }


        /// <summary>
        /// Compares assignments by e-mail address as an unordered collection in which counts
        /// matter. Source e-mails first pass through automatic domain replacement and are
        /// lowercased; destination e-mails are used as stored. For example, source {B, a} and
        /// destination {A, b}, once the domains match, both sort to a, b and compare equal. A name
        /// that appears twice on only one side gives false.
        /// </summary>
        public bool CompareAssignments(List<TeamPlanAssignment> srcAssignments, List<TeamPlanAssignment> destAssignments)
        {
            // Null lists are treated as empty, so null and empty compare equal.
            if (srcAssignments == null)
            {
                srcAssignments = new List<TeamPlanAssignment>();
            }
            if (destAssignments == null)
            {
                destAssignments = new List<TeamPlanAssignment>();
            }
            var srcUserMail = new List<string>();
            foreach (var assignment in srcAssignments)
            {
                var srcEmail = assignment.AssignedToEmail;
                DomainReplacer.ReplaceDomainAddreses(ref srcEmail, Migration.Core.DomainReplacementType.Automatic, configuration);
                srcUserMail.Add(srcEmail.ToLower());
            }
            // Both sides are sorted with the same case-insensitive comparer, which makes the
            // pairwise SequenceEqual independent of the original order.
            var destUserMail = destAssignments.Select(s => s.AssignedToEmail).ToList().OrderBy(o => o, StringComparer.InvariantCultureIgnoreCase).ToList();
            return srcUserMail.OrderBy(o => o, StringComparer.InvariantCultureIgnoreCase).ToList().SequenceEqual(destUserMail, StringComparer.InvariantCultureIgnoreCase);
        }

        #region private        

        /// <summary>
        /// Keeps only entries whose value's string form parses as a boolean (for example "True" or
        /// "false") and drops the others. A null input yields an empty object rather than null.
        /// </summary>
        private TeamPlanAppliedCategories BuildAppliedCategoriesExport(PlannerAppliedCategories appliedCategories)
        {
            if (appliedCategories == null)
            {
                return new TeamPlanAppliedCategories();
            }
            TeamPlanAppliedCategories teamPlanAppliedCategories = new TeamPlanAppliedCategories();
            if (appliedCategories.AdditionalData != null && appliedCategories.AdditionalData.Any())
            {
                foreach (KeyValuePair<string, object> item in appliedCategories.AdditionalData)
                {
                    if (item.Value != null && bool.TryParse(item.Value.ToString(), out bool category))
                    {
                        teamPlanAppliedCategories.AdditionalData.Add(item.Key, category);
                    }
                }
            }


            return teamPlanAppliedCategories;
        }

        /// <summary>
        /// Copies each exported key and value, then adds as false every key the destination has but
        /// the export lacks, so those categories are switched off. Example: export {category1:
        /// true} and destination {category1: true, category4: true} give {category1: true,
        /// category4: false}. A null export returns null. An export with null AdditionalData yields
        /// an empty dictionary and skips the destination merge.
        /// </summary>
        private PlannerAppliedCategories BuildTeamAppliedCategoriesImport(TeamPlanAppliedCategories expAppliedCategories, TeamPlanAppliedCategories destAppliedCategories)
        {
            if (expAppliedCategories == null)
            {
                return null;
            }
            PlannerAppliedCategories plannerAppliedCategories = new PlannerAppliedCategories { AdditionalData = new Dictionary<string, object>()};

            if (expAppliedCategories.AdditionalData != null)
            {
                foreach (var item in expAppliedCategories.AdditionalData)
                {
                    plannerAppliedCategories.AdditionalData.Add(item.Key, item.Value);
                }

                if (destAppliedCategories != null && destAppliedCategories.AdditionalData != null && destAppliedCategories.AdditionalData.Any())
                {
                    foreach (var item in destAppliedCategories.AdditionalData.Where(w => !expAppliedCategories.AdditionalData.ContainsKey(w.Key)))
                    {
                        plannerAppliedCategories.AdditionalData.Add(item.Key, false);
                    }
                }
            }
            
            return plannerAppliedCategories;
        }

        /// <summary>
        /// Items are ordered by descending OrderHint using the default string comparer, and entries
        /// without a key or value are skipped. Any exception is logged and the items gathered so
        /// far are returned, so a malformed checklist yields a partial list instead of stopping the
        /// export.
        /// </summary>
        private List<TeamPlanChecklistItem> BuildTeamPlanChecklistExport(PlannerChecklistItems checklist)
        {
            List<TeamPlanChecklistItem> checklistList = new List<TeamPlanChecklistItem>();
            try
            {
                if (checklist == null || !checklist.AdditionalData.Any())
                {
                    return checklistList;
                }
                foreach (var item in PlannerChecklistItems(checklist.AdditionalData).OrderByDescending(p => p.Value.OrderHint))
                {
                    if (item.Key != null && item.Value != null)
                    {
                        TeamPlanChecklistItem teamPlanChecklistItem = new TeamPlanChecklistItem
                        {
                            Id = item.Key,
                            IsChecked = item.Value.IsChecked ?? false,
                            Title = item.Value.Title,
                            OrderHint = item.Value.OrderHint
                        };
                        checklistList.Add(teamPlanChecklistItem);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, StringDecoder.DecodeString(-136749658));
            }
            return checklistList;
        }
        
        /// <summary>
        /// Turns Graph's untyped checklist dictionary into typed items. Each UntypedObject value is
        /// serialized to a JSON string with Kiota, parsed, and deserialized into
        /// PlannerChecklistItem with case-insensitive property names. Values of any other type are
        /// skipped, and keys are kept as given.
        /// </summary>
        public static Dictionary<string, PlannerChecklistItem> PlannerChecklistItems(IDictionary<string, object> checklistItems)
            {
                var checklistInfo = new Dictionary<string, PlannerChecklistItem>();
                foreach (KeyValuePair<string, object> keyValuePair in checklistItems)
                {
                    PlannerChecklistItem plannerChecklistItem;
                    object value = keyValuePair.Value;
                    UntypedObject untypedObject = value as UntypedObject;
                    if (untypedObject != null)
                    {
                        // The Kiota serializer is asynchronous; its result is obtained through
                        // TaskHelper.ExecuteSyncTask so that this method stays synchronous.
                        plannerChecklistItem = JsonSerializer.Deserialize<PlannerChecklistItem>(JsonDocument.Parse(TaskHelper.ExecuteSyncTask(() => KiotaJsonSerializer.SerializeAsStringAsync(untypedObject)), default(JsonDocumentOptions)), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                        checklistInfo.Add(keyValuePair.Key, plannerChecklistItem);
                    }
                }
                return checklistInfo;
            }
        

        /// <summary>
        /// Reuses the checklist from plannerTaskDetails if there is one and changes it in place;
        /// otherwise it creates a new one. With nothing to import, the existing checklist is
        /// returned untouched. Otherwise every existing key is set to null and each imported item
        /// is added under a fresh GUID key, so item ids are never reused. Errors are logged and
        /// whatever has been built is returned.
        /// </summary>
        private PlannerChecklistItems BuildTeamPlanChecklistImport(List<TeamPlanChecklistItem> checklistItems, PlannerTaskDetails plannerTaskDetails)
        {
            PlannerChecklistItems checklist = null;
            try
            {
                if (plannerTaskDetails != null && plannerTaskDetails.Checklist != null)
                {
                    checklist = plannerTaskDetails.Checklist;
                }
                if (checklist == null)
                {
                    checklist = new PlannerChecklistItems();
                }
                // Returning early here leaves the destination's current items as they are, with no
                // keys set to null.
                if (checklistItems == null || !checklistItems.Any())
                {
                    return checklist;
                }

                if (checklist.AdditionalData.Any())
                {
                    // ToList copies the entries before the loop, so assigning through the indexer
                    // does not change the collection being enumerated.
                    foreach (var key in checklist.AdditionalData.ToList().Select(s => s.Key))
                    {
                        checklist.AdditionalData[key] = null;
                    }
                }

                // Items are walked in descending ordinal OrderHint order and given order hints of
                // decreasing length. With three items, the first gets CreateOrder(3), the next
                // CreateOrder(2) and the last CreateOrder(1).
                int checklistOrder = checklistItems.Count;
                var orderCheckList = checklistItems.OrderByDescending(p => p.OrderHint, StringComparer.Ordinal);
                foreach (TeamPlanChecklistItem item in orderCheckList)
                {
                    // A new GUID per item keeps the new keys apart from the existing keys that
                    // were just set to null.
                    string valueKey = Guid.NewGuid().ToString();
                    logger.Trace(StringDecoder.DecodeString(-136749703), StringDecoder.DecodeString(-136749798), valueKey, item.Title);
                    checklist.AdditionalData.Add(valueKey, new PlannerChecklistItem
                    {
                         IsChecked = item.IsChecked,
                         OdataType = StringDecoder.DecodeString(-136749830),
                         Title = item.Title,
                         OrderHint = CreateOrder(checklistOrder)
                    });
                    checklistOrder--;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, StringDecoder.DecodeString(-136749658));
            }
            return checklist;
        }

        /// <summary>
        /// Each non-null entry's key is the assigned user id. It is kept as AssignedToId and
        /// resolved to an e-mail through allUsers; entries with a null value are skipped.
        /// </summary>
        private List<TeamPlanAssignment> BuildAssignmentsExport(PlannerAssignments assignments, IDictionary<string, UserGroupDetailed> allUsers)
        {
            List<TeamPlanAssignment> teamPlanAssignments = new List<TeamPlanAssignment>();
            if (assignments == null || !assignments.AdditionalData.Any())
            {
                return teamPlanAssignments;
            }
            foreach (var item in assignments.AdditionalData)
            {
                if (item.Value != null)
                {
                    string assignedUserId = item.Key ?? string.Empty;
                    string assignedUserEmail = TeamsUserResolver.ResolveUserEmailByUniqueId(assignedUserId, allUsers);
                    TeamPlanAssignment assignment = new TeamPlanAssignment { AssignedToEmail = assignedUserEmail, AssignedToId = assignedUserId };
                    teamPlanAssignments.Add(assignment);
                }
            }
            return teamPlanAssignments;
        }

        /// <summary>
        /// Resolves each exported e-mail to a destination user id. An unresolved user is logged as
        /// a warning and left out, so the result may hold fewer entries than the export. The
        /// resolved id is the dictionary key, and each value carries the same fixed order hint as
        /// CreateOrder(1). expAssignments must not be null.
        /// </summary>
        private PlannerAssignments BuildAssignmentsImport(List<TeamPlanAssignment> expAssignments, IDictionary<string, UserGroupDetailed> allDestinationUsers)
        {
            PlannerAssignments assignments = new PlannerAssignments
            {
                AdditionalData = new Dictionary<string, object>()
            };

            foreach (TeamPlanAssignment value in expAssignments)
            {
                string userEmail = value.AssignedToEmail;

                string untypedString = TeamsUserResolver.ResolveUserIdByEmail(configuration, userEmail, allDestinationUsers, true);
                if (string.IsNullOrEmpty(untypedString))
                {
                    logger.Warn(StringDecoder.DecodeString(-136749875), userEmail);
                }
                else
                {
                    
                    assignments.AdditionalData.Add(untypedString, new PlannerAssignment
                    {
                        OdataType = StringDecoder.DecodeString(-136749957),
                        OrderHint = StringDecoder.DecodeString(-136749125)
                    });
                }
            }
            return assignments;
        }

        /// <summary>
        /// Applies the same JSON round trip as PlannerChecklistItems to produce typed external
        /// references keyed by the original dictionary key; values that are not UntypedObject are
        /// skipped.
        /// </summary>
        public static Dictionary<string, PlannerExternalReference> PlannerReferences(IDictionary<string, object> srcReferences)
        {
            var referenceInfo = new Dictionary<string, PlannerExternalReference>();
            foreach (KeyValuePair<string, object> keyValuePair in srcReferences)
            {
                PlannerExternalReference reference;
                object value = keyValuePair.Value;
                UntypedObject untypedObject = value as UntypedObject;
                if (untypedObject != null)
                {
                    reference = JsonSerializer.Deserialize<PlannerExternalReference>(JsonDocument.Parse(TaskHelper.ExecuteSyncTask(() => KiotaJsonSerializer.SerializeAsStringAsync(untypedObject)), default(JsonDocumentOptions)), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                    referenceInfo.Add(keyValuePair.Key, reference);
                }
            }
            return referenceInfo;
        }

        /// <summary>
        /// The dictionary key becomes Url. The result is sorted by PreviewPriority in descending
        /// ordinal order, the same ordering the import step uses.
        /// </summary>
        private List<TeamPlanReference> BuildTeamPlanReferenceExport(PlannerExternalReferences references)
        {
            List<TeamPlanReference> teamPlanReferences = new List<TeamPlanReference>();

            if (references == null || !references.AdditionalData.Any())
            {
                return teamPlanReferences;
            }
            foreach (var item in TeamPlanBuilder.PlannerReferences(references.AdditionalData))
            {
                if (item.Value != null)
                {
                    TeamPlanReference teamPlanReference = new TeamPlanReference
                    {
                        Alias = item.Value.Alias,
                        Type = item.Value.Type,
                        Url = item.Key,
                        PreviewPriority = item.Value.PreviewPriority
                    };
                    teamPlanReferences.Add(teamPlanReference);
                }
            }
            teamPlanReferences = teamPlanReferences.OrderByDescending(p => p.PreviewPriority, StringComparer.Ordinal).ToList();

            return teamPlanReferences;
        }


        /// <summary>
        /// Rebuilds references for the destination, keeping only those whose target document has
        /// already been migrated. Each URL has its query string removed and is lowercased, and
        /// three candidate locations are tried together with the alias. The method never returns
        /// null: the result has a non-null dictionary, which is empty when nothing matches.
        /// </summary>
        private PlannerExternalReferences BuildTeamPlanReferenceImport(List<TeamPlanReference> references)
        {
            PlannerExternalReferences plannerReferences = new PlannerExternalReferences();
            plannerReferences.AdditionalData = new Dictionary<string, object>();

            if (references == null || !references.Any())
            {
                return plannerReferences;
            }
            var orderReference = references.OrderByDescending(p => p.PreviewPriority, StringComparer.Ordinal);
            foreach (var item in orderReference)

            {
                if (!string.IsNullOrEmpty(item.Url))
                {
                    //Remove params string after char '?' 
                    string normalizeMigratedUrl = item.Url.Split('?')[0].ToLower();

                    // The decoded form is only one of the candidates. For example, a path
                    // containing %20 is also tried with a space, while the dictionary key stays in
                    // the undecoded form.
                    string key = HttpUtility.UrlDecode(normalizeMigratedUrl);

                    
                    // Candidates are the lowercased URL as it is, the URL after the urlConversions
                    // table is applied, and the URL-decoded form.
                    List<string> potentialKnownLocations = new()
                    {
                        normalizeMigratedUrl,
                        StringUtil.ApplyCustomConversions(normalizeMigratedUrl, urlConversions),
                        key
                    };

                    // A reference whose document is not found by alias at any of these locations
                    // is left out of the result.
                    var internalMigratedDocument = InternalDocumentRecord.TryFindExistingMigratedDocumentByNameAndBaseOriginalLocation(configuration, userId, item.Alias, potentialKnownLocations);
                    if (internalMigratedDocument!=null)
                    {
                        // PreviewPriority gets the CreateOrder(1) string appended unless it
                        // already ends with it; for example, P becomes P followed by that string,
                        // and a value that already ends with it is kept as it is.
                        PlannerExternalReference plannerReference = new PlannerExternalReference
                        {
                            OdataType = StringDecoder.DecodeString(-136750004),
                            Alias = item.Alias,
                            PreviewPriority = item.PreviewPriority.EndsWith(StringDecoder.DecodeString(-136749125)) ? item.PreviewPriority : item.PreviewPriority + StringDecoder.DecodeString(-136749125),
                            Type = item.Type
                        };
                        plannerReferences.AdditionalData.Add(normalizeMigratedUrl, plannerReference);
                    }
                }
            }
            return plannerReferences;
        }

        /// <summary>
        /// Returns the fixed separator repeated order times, with at least one copy: 3 gives three
        /// copies, while 1, 0 or a negative number give one. Because the first item in sort order
        /// gets the largest count, each checklist item's hint is longer than the hints of the items
        /// after it.
        /// </summary>
        private string CreateOrder(int order)
        {
            string sep = StringDecoder.DecodeString(-136749125);
            string str = StringDecoder.DecodeString(-136749125);
            for (int i = 1; i < order; i++)
            {
                str += sep;
            }
            return str;
        }

        #endregion private
    }
}
