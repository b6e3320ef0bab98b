using Google.Apis.HangoutsChat.v1.Data;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google.Import.Spaces;
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Google
{
  /// <summary>
  /// The other half of TeamsToSpacesImporter: whether a space still takes imported messages, the
  /// document records of hosted images, and the members given to a space.
  /// </summary>
  internal sealed partial class TeamsToSpacesImporter
  {
    /// <summary>
    /// A space that was not finalized takes messages; a finalized one only while it is still in
    /// import mode (the finalize did not complete).
    /// </summary>
    private bool CheckSpaceStatus(string spaceName, bool isFinalized)
    {
      if (!isFinalized)
      {
        return true;
      }

      Space space = _botServiceWrapper.GetSpace(spaceName, true);
      return space?.ImportMode == true;
    }

    /// <summary>
    /// Records a hosted image of a message as a document of the chat attachments folder, named by
    /// its alternate text where the message gives one.
    /// </summary>
    private void CreateDocumentRecord(string documentId, string folderName, string messageId, byte[] bytes, string contentType, string importUserId, string alternateText)
    {
      string fileName = string.IsNullOrEmpty(alternateText) || "undefined".Equals(alternateText) ? messageId + "_" + documentId : alternateText;
      GoogleSpacesHelper.CreateInternalDocument(_configuration, fileName, contentType, documentId, bytes, folderName, _chatAttachmentsFolderDocumentId, importUserId);
    }

    /// <summary>
    /// Adds the members to the space: owners as managers, the others as members. A member without
    /// a Workspace account is skipped, one already in the space is left as is.
    /// </summary>
    private void CreateMemberPermission(string spaceId, List<InternalSystemGroupMember> members)
    {
      foreach (InternalSystemGroupMember member in members)
      {
        if (string.IsNullOrEmpty(member.MemberId) || !_usersWithWorkspace.TryGetValue(member.MemberId, out string userId))
        {
          _logger.Warn("Space member {Email} is not found in the destination. Skipping.", member.MemberId);
          continue;
        }

        Membership membership = new Membership
        {
          Member = new User { Name = "users/" + userId, Type = "HUMAN" },
          Role = "OWNER".Equals(member.MemberType, StringComparison.OrdinalIgnoreCase) ? "ROLE_MANAGER" : "ROLE_MEMBER"
        };
        try
        {
          _botServiceWrapper.AddSpaceMember(spaceId, membership);
        }
        catch (Exception ex) when (ex.Message.IndexOf("already exists", StringComparison.OrdinalIgnoreCase) >= 0)
        {
          _logger.Trace("{Email} is already a member of space {SpaceId}", member.MemberId, spaceId);
        }
      }
    }
  }
}
