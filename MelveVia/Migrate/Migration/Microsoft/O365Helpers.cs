using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Microsoft.Exceptions;
using Microsoft.Graph.Models;
using Channel = Microsoft.Graph.Models.Channel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace MelveVia.Migrate.Migration.Microsoft
{
    /// <summary>
    /// The names with the Global\ prefix name machine-wide named mutexes, so every process on the
    /// host shares the same lock. Renaming them breaks coordination with processes still using the
    /// old names.
    /// </summary>
    public class MutexConstants
    {
        public const string O365_GROUP_CACHE_MUTEX = @"Global\Fabrikam-O365GroupCacheMutex";
        public const string O365_USER_CACHE_MUTEX = @"Global\Fabrikam-O365UserCacheMutex";
        public const string O365_USER_OBJECTS_CACHE_MUTEX = @"Global\Fabrikam-O365UserObjectsMutex";
        public const string ADMIN_USER_OWNED_OBJECTS = "AdminUserOwnedObjects";
    }

    /// <summary>
    /// Provides utility methods for working with Office 365 groups, including membership operations and group-related task
    /// coordination.
    /// </summary>
    /// <remarks>The O365GroupHelper class offers static methods to assist with common Office 365 group
    /// management scenarios, such as retrieving group members, managing membership, and performing operations on group
    /// tasks. These methods are designed for integration into larger applications that interact with Office 365 group
    /// APIs, and do not provide direct API access themselves. All members are static, and the class does not maintain
    /// state between calls.</remarks>
    public static class O365GroupHelper
    {
        #region Static properties

        private static readonly NLog.Logger _log = NLog.LogManager.GetLogger("O365GroupHelper");

        #endregion Static properties

        /// <summary>
        /// Determines whether the specified additional data or group resource provisioning options indicate that a group
        /// is a Microsoft Team.
        /// </summary>
        /// <param name="additionalData">A dictionary containing additional data associated with the group. The "groupTypes" key is expected to contain
        /// an array of group type identifiers.</param>
        /// <param name="groupResourceProvisioningOptions">A list of resource provisioning options associated with the group, which may indicate if the group is a Microsoft Team.</param>
        /// <returns>true if the group is identified as a Microsoft Team based on the provided data or options; otherwise,
        /// false.</returns>
        public static bool IsMicrosoftTeam(IDictionary<string, object> additionalData, List<string> groupResourceProvisioningOptions)
        {
            // The provisioning options are checked first. The additionalData route is only a
            // fallback for payloads where that list is absent.
            if (groupResourceProvisioningOptions != null && groupResourceProvisioningOptions.Contains("Team"))
            {
                return true;
            }

            if (additionalData is null || !additionalData.TryGetValue("groupTypes", out var rawValue))
            {
                return false;
            }

            // Only Kiota's UntypedArray form is recognised. Any other runtime shape of
            // "groupTypes" counts as not a team.
            if (rawValue is not global::Microsoft.Kiota.Abstractions.Serialization.UntypedArray array)
            {
                return false;
            }

            foreach (var node in array.GetValue())
            {
                // The comparison is ordinal and case-sensitive, so "team" does not match.
                if (node is global::Microsoft.Kiota.Abstractions.Serialization.UntypedString s
                    && "Team".Equals(s.GetValue()))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Ensures that the specified page size does not exceed the maximum allowed value of 50.
        /// </summary>
        /// <param name="pageSize">The requested number of items per page. Must be a positive integer.</param>
        /// <returns>The validated page size, which will be at most 50.</returns>
        public static int ValidateMaxPageSizeChannels(int pageSize)
        {
            // Only the upper bound is enforced. Zero or negative values pass through unchanged.
            if (pageSize > 50)
                pageSize = 50;
            return pageSize;
        }

        /// <summary>
        /// Gets the channel type that corresponds to the specified membership type.
        /// </summary>
        /// <param name="membershipType">The membership type identifier for which to determine the channel type. Valid values are "private",
        /// "shared", "standard" and "unknownFutureValue".</param>
        /// <returns>A <see cref="ChannelMembershipType"/> value representing the type of channel associated with the provided
        /// membership type.</returns>
        public static ChannelMembershipType GetChannelType(string membershipType)
        {
            // Null or empty input is rejected before matching. Matching ignores case.
            ThrowIf.Argument.IsEmpty(membershipType, nameof(membershipType));
            if (membershipType.Equals("private", StringComparison.OrdinalIgnoreCase))
            {
                return ChannelMembershipType.Private;
            }
            else if (membershipType.Equals("unknownFutureValue", StringComparison.OrdinalIgnoreCase))
            {
                return ChannelMembershipType.UnknownFutureValue;
            }
            else if (membershipType.Equals("shared", StringComparison.OrdinalIgnoreCase))
            {
                return ChannelMembershipType.Shared;
            }
            else if (membershipType.Equals("standard", StringComparison.OrdinalIgnoreCase))
            {
                return ChannelMembershipType.Standard;
            }
            else
            {
                // Any value other than the four listed throws.
                throw new ArgumentException("Invalid membership type for private channel.");
            }
        }

        /// <summary>
        /// Gets the value of the response's Location header, or throws an exception if
        /// the header is missing or empty.
        /// </summary>
        /// <param name="response">The HTTP response containing the Location header. Cannot be
        /// null.</param>
        /// <param name="direction">The direction context to include in any exception thrown if the response is null or does not contain a
        /// Location header.</param>
        /// <returns>The original string of the Location header.</returns>
        /// <exception cref="MicrosoftTeamException">Thrown if the response is null or if the response does not contain a Location header or if the Location
        /// header is empty.</exception>
        public static string GetLocationHeaderOrThrow(HttpResponseMessage response, Direction direction)
        {
            if (response == null)
            {
                throw new MicrosoftTeamException(direction, "Response is null.");
            }
            // OriginalString keeps the header text exactly as received, including relative forms,
            // rather than a normalised absolute URI.
            var locationHeader = response.Headers.Location?.OriginalString;
            if (string.IsNullOrEmpty(locationHeader))
            {
                throw new MicrosoftTeamException(direction, "Location header is not found in response.");
            }
            return locationHeader;
        }

        /// <summary>
        /// Gets the graph channel member.
        /// </summary>
        /// <param name="conversationMember">The conversation member.</param>
        /// <returns>Graph channel member.</returns>
        public static ChannelMemberModel BuildChannelMember(ConversationMember conversationMember)
        {
            // Only AAD user members are mapped. Other member kinds return null and are dropped by
            // BuildChannelMembers.
            var member = conversationMember as AadUserConversationMember;
            if (member == null)
            {
                return null;
            }
            // Roles must be non-null, otherwise ToList throws.
            return new ChannelMemberModel
            {
                Id = member.Id,
                Roles = member.Roles.ToList(),
                DisplayName = member.DisplayName,
                Email = member.Email,
                UserId = member.UserId
            };
        }

        /// <summary>
        /// Builds the channel members.
        /// </summary>
        /// <param name="conversationMembers">The conversation members.</param>
        /// <returns>List of channel members.</returns>
        public static List<ChannelMemberModel> BuildChannelMembers(IList<ConversationMember> conversationMembers)
        {

            // A null input gives an empty list, so callers never receive null.
            return conversationMembers?.Select(BuildChannelMember).Where(x => x != null).ToList()
                ?? new List<ChannelMemberModel>();
        }

        /// <summary>
        /// Builds the GraphChannelModel.
        /// </summary>
        /// <param name="channel">The Microsoft graph channel.</param>
        /// <param name="primaryChannel">The primary graph channel.</param>
        /// <returns>GraphChannelModel.</returns>
        public static ChannelModel BuildChannel(Channel channel, Channel primaryChannel = null)
        {
            if (channel == null)
            {
                return null;
            }
            return new ChannelModel
            {
                Id = channel.Id,
                Description = channel.Description,
                DisplayName = channel.DisplayName,
                Email = channel.Email,
                MembershipType = channel.MembershipType?.ToString(),
                WebUrl = channel.WebUrl,
                ChannelMembers = O365GroupHelper.BuildChannelMembers(channel.Members),
                CreatedDateTime = channel.CreatedDateTime,
                IsFavoriteByDefault = channel.IsFavoriteByDefault,
                IsPrimary = IsSameGraphChannel(channel, primaryChannel)
            };
        }

        /// <summary>
        /// Returns whether both channels have equal ids.
        /// </summary>
        /// <param name="x">A graph channel model.</param>
        /// <param name="y">A graph channel model.</param>
        /// <returns>True if both channels have equal ids.</returns>
        private static bool IsSameGraphChannel(Channel x, Channel y)
        {
            // Two channels that both have null Ids still compare equal here, but only when both
            // channel objects are present.
            if (x == null || y == null)
            {
                return false;
            }
            return x.Id == y.Id;
        }
    }
}
