/*
 * Converts internal space permission settings into Google Chat API PermissionSettings and builds
 * permission-only space update requests. DeterminePredefinedPermissionForCreation first maps every
 * internal field, then classifies the result with IsAnnouncementSpace and then
 * IsCollaborationSpace. That class decides which fields MapToUpdatableApiPermissionSettings fills
 * in and which fixed list GenerateCompleteUpdateMask returns. CreatePermissionOnlyUpdateSpace puts
 * these together: given the space's current API permissions, it masks only the fields
 * HasPermissionChanged reports as different; otherwise it masks the whole field list for the
 * chosen class.
 */
using System.Collections.Generic;
using System.Linq;
using Google.Apis.HangoutsChat.v1.Data;
using static MelveVia.Migrate.Migration.Core.InternalObjects.InternalSpace;

using ApiPermissionSettings = Google.Apis.HangoutsChat.v1.Data.PermissionSettings;
using ApiPermissionSetting = Google.Apis.HangoutsChat.v1.Data.PermissionSetting;

using MigrationPermissionSettings = MelveVia.Migrate.Migration.Core.InternalObjects.InternalSpace.InternalPermissionSettings;

namespace MelveVia.Migrate.Migration.Google.Import.Spaces
{
    /// <summary>
    /// Helper class for Google Chat Space update operations including permissions.
    /// </summary>
    public static class GoogleChatSpacePermissionHelper
    {
        /// <summary>
        /// Predefined permission settings based on Google Chat documentation.
        /// </summary>
        public enum PredefinedPermissionSettings
        {
            /// <summary>
            /// The creation path never yields this value; DeterminePermissionType returns it, and
            /// GenerateCompleteUpdateMask maps it to an empty mask.
            /// </summary>
            PREDEFINED_PERMISSION_SETTINGS_UNSPECIFIED,
            COLLABORATION_SPACE,
            ANNOUNCEMENT_SPACE
        }

        /// <summary>
        /// Determines the predefined permission setting required for creating a space.
        /// </summary>
        public static PredefinedPermissionSettings DeterminePredefinedPermissionForCreation(
            MigrationPermissionSettings? internalPermissions)
        {
            // Without internal settings no classification is attempted and the space is treated as
            // collaboration.
            if (internalPermissions == null)
            {
                return PredefinedPermissionSettings.COLLABORATION_SPACE; // Default
            }

            // Convert to API format for validation
            var apiPermissions = MapToUpdatableApiPermissionSettings(internalPermissions, null);
            
            // Announcement is tested first, so a set that meets both tests is classed as
            // announcement; for example, managers-only PostMessages wins even if four other
            // settings allow members.
            if (IsAnnouncementSpace(apiPermissions))
            {
                return PredefinedPermissionSettings.ANNOUNCEMENT_SPACE;
            }
            
            // This branch and the fallthrough both return COLLABORATION_SPACE, so any set that is
            // not announcement-like ends as collaboration.
            if (IsCollaborationSpace(apiPermissions))
            {
                return PredefinedPermissionSettings.COLLABORATION_SPACE;
            }

            // Default to collaboration for spaces with permissions that don't fit announcement pattern
            return PredefinedPermissionSettings.COLLABORATION_SPACE;
        }

        /// <summary>
        /// Creates a permission-only update request for updating an existing space.
        /// </summary>
        public static PermissionOnlyUpdateRequest CreatePermissionOnlyUpdateSpace(
            MigrationPermissionSettings? internalPermissions,
            string spaceName,
            ApiPermissionSettings? currentApiPermissions = null)
        {
            // Signals that there is nothing to update: Space is null and both mask forms are
            // empty.
            if (internalPermissions == null || string.IsNullOrEmpty(spaceName))
            {
                return new PermissionOnlyUpdateRequest
                {
                    Space = null,
                    UpdateMask = new List<string>(),
                    UpdateMaskString = string.Empty
                };
            }

            // This step only ever gives announcement or collaboration, which decides both the
            // fields set below and the fallback mask.
            var predefinedSetting = DeterminePredefinedPermissionForCreation(internalPermissions);
            // With an announcement class, UseAtMentionAll, ManageApps, ManageWebhooks and
            // PostMessages stay null in the result; with a collaboration class, ReplyMessages and
            // PostMessages stay null.
            var apiPermissions = MapToUpdatableApiPermissionSettings(internalPermissions, predefinedSetting);

            // The Space carries only permission settings; the update mask limits which of them the
            // API applies.
            var spaceForPermissionUpdate = new Space
            {
                PermissionSettings = apiPermissions
            };

            // If we have current permissions, use selective update mask
            // Otherwise, use complete update mask
            List<string> updateMask;
            
            // Fields left null in the target count as unchanged, so the selective mask stays
            // within the class's field set, and permissions that already match give an empty mask.
            if (currentApiPermissions != null)
            {
                // Only update permissions that are actually changing
                updateMask = GenerateUpdateMask(currentApiPermissions, apiPermissions);
            }
            else
            {
                // Fallback: Update all predefined permissions
                updateMask = GenerateCompleteUpdateMask(predefinedSetting);
            }

            // The joined form is comma-separated, for example
            // "permissionSettings.manageMembersAndGroups,permissionSettings.toggleHistory".
            return new PermissionOnlyUpdateRequest
            {
                Space = spaceForPermissionUpdate,
                UpdateMask = updateMask,
                UpdateMaskString = string.Join(",", updateMask)
            };
        }

        /// <summary>
        /// Determines the predefined permission type for a given set of permissions.
        /// </summary>
        public static PredefinedPermissionSettings DeterminePermissionType(ApiPermissionSettings permissions)
        {
            // A null input is reported as unspecified rather than the collaboration default used
            // at creation.
            if (permissions == null)
                return PredefinedPermissionSettings.PREDEFINED_PERMISSION_SETTINGS_UNSPECIFIED;

            // Precedence matches the creation path, but a set that fits neither test stays
            // UNSPECIFIED here instead of falling back to collaboration.
            if (IsAnnouncementSpace(permissions))
                return PredefinedPermissionSettings.ANNOUNCEMENT_SPACE;

            if (IsCollaborationSpace(permissions))
                return PredefinedPermissionSettings.COLLABORATION_SPACE;

            return PredefinedPermissionSettings.PREDEFINED_PERMISSION_SETTINGS_UNSPECIFIED;
        }

        /// <summary>
        /// Maps internal permission settings to Google Chat API PermissionSettings.
        /// </summary>
        public static ApiPermissionSettings? MapToUpdatableApiPermissionSettings(
            MigrationPermissionSettings? internalPermissions,
            PredefinedPermissionSettings? settings)
        {
            // A null internal set maps to null, not to an empty settings object.
            if (internalPermissions == null)
                return null;

            // This object is filled only by the class branches below, so UNSPECIFIED produces
            // settings with every field null.
            var apiPermissions = new ApiPermissionSettings();

            // Default settings
            if (settings == null)
            {
                // With no class given, all eight fields are mapped, including PostMessages, which
                // IsAnnouncementSpace reads during classification.
                return new ApiPermissionSettings
                {
                    ManageMembersAndGroups = MapToApiPermissionSetting(internalPermissions.ManageMembersAndGroups),
                    ModifySpaceDetails = MapToApiPermissionSetting(internalPermissions.ModifySpaceDetails),
                    ToggleHistory = MapToApiPermissionSetting(internalPermissions.ToggleHistory),
                    UseAtMentionAll = MapToApiPermissionSetting(internalPermissions.UseAtMentionAll),
                    ManageApps = MapToApiPermissionSetting(internalPermissions.ManageApps),
                    ManageWebhooks = MapToApiPermissionSetting(internalPermissions.ManageWebhooks),
                    ReplyMessages = MapToApiPermissionSetting(internalPermissions.ReplyMessages),
                    PostMessages = MapToApiPermissionSetting(internalPermissions.PostMessages)
                };
            }

            // Announcement fills four fields: members and groups, space details, history and
            // replies.
            if (settings == PredefinedPermissionSettings.ANNOUNCEMENT_SPACE)
            {
                apiPermissions.ManageMembersAndGroups = MapToApiPermissionSetting(internalPermissions.ManageMembersAndGroups);
                apiPermissions.ModifySpaceDetails = MapToApiPermissionSetting(internalPermissions.ModifySpaceDetails);
                apiPermissions.ToggleHistory = MapToApiPermissionSetting(internalPermissions.ToggleHistory);
                apiPermissions.ReplyMessages = MapToApiPermissionSetting(internalPermissions.ReplyMessages);
            }
            else if (settings == PredefinedPermissionSettings.COLLABORATION_SPACE)
            {
                // Collaboration fills six fields, leaving replies and posting unset.
                apiPermissions.ManageMembersAndGroups = MapToApiPermissionSetting(internalPermissions.ManageMembersAndGroups);
                apiPermissions.ModifySpaceDetails = MapToApiPermissionSetting(internalPermissions.ModifySpaceDetails);
                apiPermissions.ToggleHistory = MapToApiPermissionSetting(internalPermissions.ToggleHistory);
                apiPermissions.UseAtMentionAll = MapToApiPermissionSetting(internalPermissions.UseAtMentionAll);
                apiPermissions.ManageApps = MapToApiPermissionSetting(internalPermissions.ManageApps);
                apiPermissions.ManageWebhooks = MapToApiPermissionSetting(internalPermissions.ManageWebhooks);
            }

            return apiPermissions;
        }

        /// <summary>
        /// Generates appropriate update mask by comparing current and target permissions.
        /// Only permissions that are actually changing are included.
        /// </summary>
        public static List<string> GenerateUpdateMask(
            ApiPermissionSettings? currentPermissions,
            ApiPermissionSettings? targetPermissions)
        {
            var updateMask = new List<string>();

            // If either side is missing, no fields are compared and the mask is empty.
            if (currentPermissions == null || targetPermissions == null)
            {
                return updateMask;
            }

            // Compare each permission and add to mask only if changed
            if (HasPermissionChanged(currentPermissions.ManageMembersAndGroups, targetPermissions.ManageMembersAndGroups))
            {
                // The order of these checks fixes the order of the mask; PostMessages is never
                // compared, so it never appears in the mask.
                updateMask.Add("permissionSettings.manageMembersAndGroups");
            }

            if (HasPermissionChanged(currentPermissions.ModifySpaceDetails, targetPermissions.ModifySpaceDetails))
            {
                updateMask.Add("permissionSettings.modifySpaceDetails");
            }

            if (HasPermissionChanged(currentPermissions.ToggleHistory, targetPermissions.ToggleHistory))
            {
                updateMask.Add("permissionSettings.toggleHistory");
            }

            if (HasPermissionChanged(currentPermissions.UseAtMentionAll, targetPermissions.UseAtMentionAll))
            {
                updateMask.Add("permissionSettings.useAtMentionAll");
            }

            if (HasPermissionChanged(currentPermissions.ManageApps, targetPermissions.ManageApps))
            {
                updateMask.Add("permissionSettings.manageApps");
            }

            if (HasPermissionChanged(currentPermissions.ManageWebhooks, targetPermissions.ManageWebhooks))
            {
                updateMask.Add("permissionSettings.manageWebhooks");
            }

            // For a collaboration target, ReplyMessages is null, so this check adds nothing.
            if (HasPermissionChanged(currentPermissions.ReplyMessages, targetPermissions.ReplyMessages))
            {
                updateMask.Add("permissionSettings.replyMessages");
            }

            return updateMask;
        }

        /// <summary>
        /// Generates complete update mask for predefined permission settings.
        /// Used as fallback when current permissions are not available.
        /// </summary>
        public static List<string> GenerateCompleteUpdateMask(PredefinedPermissionSettings predefinedPermissionSettings)
        {
            // Each list matches exactly the fields MapToUpdatableApiPermissionSettings sets for
            // the same class.
            if (predefinedPermissionSettings == PredefinedPermissionSettings.ANNOUNCEMENT_SPACE)
            {
                return new List<string>
                {
                    "permissionSettings.manageMembersAndGroups",
                    "permissionSettings.modifySpaceDetails",
                    "permissionSettings.toggleHistory",
                    "permissionSettings.replyMessages"
                };
            }

            if (predefinedPermissionSettings == PredefinedPermissionSettings.COLLABORATION_SPACE)
            {
                return new List<string>
                {
                    "permissionSettings.manageMembersAndGroups",
                    "permissionSettings.modifySpaceDetails",
                    "permissionSettings.toggleHistory",
                    "permissionSettings.useAtMentionAll",
                    "permissionSettings.manageApps",
                    "permissionSettings.manageWebhooks"
                };
            }

            // UNSPECIFIED has no fixed field list, so the mask is empty.
            return new List<string>();
        }

        /// <summary>
        /// Determines if permissions match ANNOUNCEMENT_SPACE predefined settings.
        /// </summary>
        public static bool IsAnnouncementSpace(ApiPermissionSettings permissions)
        {
            // Short path: managers may post and members are not explicitly allowed, so
            // MembersAllowed false or null both qualify; for example, ManagersAllowed true with
            // MembersAllowed null returns true.
            if (permissions.PostMessages?.ManagersAllowed == true && permissions.PostMessages?.MembersAllowed != true)
            {
                return true;
            }

            // Otherwise at least four of these six settings must explicitly deny members; a null
            // setting or flag does not count, so four false and two null gives 4 and qualifies.
            var isAnnouncementLike = new[]
                {
                    permissions.ModifySpaceDetails?.MembersAllowed == false,
                    permissions.ToggleHistory?.MembersAllowed == false,
                    permissions.UseAtMentionAll?.MembersAllowed == false,
                    permissions.ManageApps?.MembersAllowed == false,
                    permissions.ManageWebhooks?.MembersAllowed == false,
                    permissions.ManageMembersAndGroups?.MembersAllowed == false
                }
                .Count(x => x) >= 4;

            return isAnnouncementLike;
        }

        public static bool IsCollaborationSpace(ApiPermissionSettings permissions)
        {
            // Only five settings are counted here, with ManageMembersAndGroups left out, and a
            // setting counts only when members are explicitly allowed; three true and two null
            // gives 3, which fails.
            var isCollaborationLike = new[]
                {
                    permissions.ModifySpaceDetails?.MembersAllowed,
                    permissions.ToggleHistory?.MembersAllowed,
                    permissions.UseAtMentionAll?.MembersAllowed,
                    permissions.ManageApps?.MembersAllowed,
                    permissions.ManageWebhooks?.MembersAllowed,
                }
                .Count(p => p == true) >= 4;

            return isCollaborationLike;
        }

        /// <summary>
        /// Maps internal permission settings to API permission setting.
        /// </summary>
        public static ApiPermissionSetting? MapToApiPermissionSetting(
            MelveVia.Migrate.Migration.Core.InternalObjects.InternalSpace.InternalPermissionSetting? internalSetting)
        {
            // A null internal setting stays null, so that API field is left unset.
            if (internalSetting == null)
                return null;

            // Both nullable flags are copied one for one, with no defaults filled in.
            return new ApiPermissionSetting
            {
                ManagersAllowed = internalSetting.ManagersAllowed,
                MembersAllowed = internalSetting.MembersAllowed
            };
        }

        /// <summary>
        /// Determines if a specific permission setting has changed between current and target.
        /// </summary>
        public static bool HasPermissionChanged(ApiPermissionSetting? current, ApiPermissionSetting? target)
        {
            // A setting the target leaves unset is not updated, so it counts as unchanged; one
            // missing on the current side and present on the target counts as a change.
            if (target == null)
                return false;
                
            if (current == null)
                return true;
                
            // The flags compare as nullable booleans, so null against false counts as a change.
            return current.ManagersAllowed != target.ManagersAllowed || 
                   current.MembersAllowed != target.MembersAllowed;
        }
    }
}
