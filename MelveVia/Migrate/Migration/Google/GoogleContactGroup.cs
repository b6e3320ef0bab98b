/*
 * Maps Google People API contact groups to the migration's group model and builds matching group
 * entries. The first CreateGroup turns a fetched ContactGroup into an InternalGroup whose Id is an
 * MD5 hash from CreateInternalGroupId. The second CreateGroup and UpdateGroupMetadata return
 * GoogleContactGroup wrappers carrying a ContactGroup entry, an Add or Update operation, and a
 * "GroupId" client-data tag. That tag and Guid both hold the group id, which ties a Google group
 * back to its internal group.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Common;
using Google.Apis.PeopleService.v1.Data;
using MelveVia.Migrate.Migration.Google.PeopleApi;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.Google
{
  public class GoogleContactGroup
  {
    /// <summary>
    /// Key of the ClientData entry that stores the internal group id on a Google group.
    /// </summary>
    public const string EXTENSION_ID = "GroupId";
    public const string OTHER_CONTACTS_GROUP_IDENTIFIER = "contactGroups/MigratedOtherContacts";
    public const string OTHER_CONTACTS_GROUP_NAME = "Migrated Other Contacts";
    public const string UNKNOWN_GROUP = "Unknown Group";

    /// <summary>
    /// Built-in system group names, each mapped to a fixed id that CreateInternalGroupId uses
    /// instead of a resource-name segment.
    /// </summary>
    private static Dictionary<string, string> m_systemGroups = new Dictionary<string, string> { { "myContacts", "6" }, { "friends", "d" }, { "family", "e" }, { "coworkers", "f" } };

    /// <summary>
    /// Holds the cast of -1 until a factory sets Add or Update; the first CreateGroup overload
    /// never sets it.
    /// </summary>
    private InternalContact.ContactOperation m_operation = (InternalContact.ContactOperation)(-1);
    public InternalContact.ContactOperation Operation
    {
      get
      {
        return m_operation;
      }
      set
      {
        m_operation = value;
      }
    }

    private InternalGroup m_group;
    public InternalGroup Group
    {
      get
      {
        return m_group;
      }
      set
      {
        m_group = value;
      }
    }

    private string m_guid;
    public string Guid
    {
      get
      {
        return m_guid;
      }
      set
      {
        m_guid = value;
      }
    }

    private ContactGroup m_entry;
    public ContactGroup Entry
    {
      get
      {
        return m_entry;
      }
      set
      {
        m_entry = value;
      }
    }

    /// <summary>
    /// Only the InternalGroup is returned; the wrapper exists just to build it. Id is empty when
    /// CreateInternalGroupId finds no usable id.
    /// </summary>
    public static InternalGroup CreateGroup(Configuration configuration, ContactGroup entry, string userId, string userExportEmail)
    {
      var isSystem = entry.GroupType == PersonContactGroupTypes.SYSTEM_CONTACT_GROUP.ToString();
      var groupId = CreateInternalGroupId(entry, userExportEmail);
      var googleGroup = new GoogleContactGroup
      {
        Group = new InternalGroup(configuration, userId)
        {
          Id = groupId,
          UserId = userId,
          Name = entry.Name,
          AddressBook = "%%MAIN_CONTACTS_FOLDER%%",
        }
      };

      if (isSystem)
      {
        // A system group's SystemGroup value prefers FormattedName and falls back to Name when
        // that is null or empty.
        googleGroup.Group.SystemGroup = string.IsNullOrEmpty(entry.FormattedName) ? entry.Name : entry.FormattedName;
      }

      googleGroup.Guid = groupId;

      return googleGroup.Group;
    }

    /// <summary>
    /// Creates a new 'Other Contacts' Group
    /// </summary>
    /// <param name="groupId"></param>
    /// <returns></returns>
    public static GoogleContactGroup CreateGroup(string groupId, string groupName)
    {
      var googleGroup = new GoogleContactGroup();

      // A null or empty groupName becomes "Unknown Group".
      googleGroup.Entry = new ContactGroup
      {
        Name = string.IsNullOrEmpty(groupName) ? UNKNOWN_GROUP : groupName,
      };
      googleGroup.Operation = InternalContact.ContactOperation.Add;
      googleGroup.Entry.ClientData = new List<GroupClientData>();
      var extension = new GroupClientData
      {
        Key = EXTENSION_ID,
        Value = groupId,
      };
      googleGroup.Guid = groupId;
      googleGroup.Entry.ClientData.Add(extension);

      return googleGroup;
    }


    /// <summary>
    /// Updates a Google Group's Metadata
    /// </summary>
    /// <param name="group"></param>
    /// <param name="groupId"></param>
    /// <returns></returns>
    public static GoogleContactGroup UpdateGroupMetadata(ContactGroup group, string groupId)
    {
      GoogleContactGroup googleGroup = new GoogleContactGroup();
      googleGroup.Entry = group;
      googleGroup.Operation = InternalContact.ContactOperation.Update;

      // An entry without ClientData gets an empty list, so the lookup below finds no tag and the
      // method returns null.
      if (googleGroup.Entry.ClientData == null)
      {
        googleGroup.Entry.ClientData = new List<GroupClientData>();
      }

      //Ensure GroupId is correct
      googleGroup.Guid = groupId;
      // Only an existing GroupId tag is overwritten; a group without one is not tagged here.
      var googleGroupClientData = googleGroup.Entry.ClientData.FirstOrDefault(x => x.Key == EXTENSION_ID);
      if (googleGroupClientData == null)
      {
        return null;//Only readonly 'member'
      }
      googleGroupClientData.Value = groupId;

      return googleGroup;
    }


    /// <summary>
    /// Creates the Internal MD5 Group Id
    /// </summary>
    /// <param name="group">The Contact Group</param>
    /// <param name="userExportEmail">The User Export Email</param>
    /// <returns>The Group ID</returns>
    public static string CreateInternalGroupId(ContactGroup group, string userExportEmail)
    {
      //Note: Tried to use list of contacts attached to this group when the entry.Id is null or blank, but it still 
      //had the same groupId for all groups.
      if (group == null)
      {
        return string.Empty;
      }

      var googleGroupId = string.Empty;

      // Both conditions must hold: a system group whose name is not in the map takes the
      // resource-name path below.
      if (group.GroupType == PersonContactGroupTypes.SYSTEM_CONTACT_GROUP.ToString() && m_systemGroups.ContainsKey(group.Name))
      {
        googleGroupId = m_systemGroups[group.Name];
      }
      else
      {
        // For "contactGroups/abc123" the split gives two parts and the id is "abc123"; one part or
        // three parts leave the id empty.
        var temp = group.ResourceName.Split('/');
        if (temp.Length == 2)
        {
          googleGroupId = temp[1]; // get last segment as group id
        }
      }

      // An empty id returns empty, so no hash is built. Otherwise the export email and id form one
      // string, and its MD5 makes the same group under the same user always hash to the same id.
      if (string.IsNullOrEmpty(googleGroupId))
      {
        return string.Empty;
      }

      //Create the new MD5 Format GroupId
      return StringUtil.MD5("http://www.google.com/m8/feeds/groups/" + userExportEmail + "/base/" + googleGroupId, false);
    }
  }
}
